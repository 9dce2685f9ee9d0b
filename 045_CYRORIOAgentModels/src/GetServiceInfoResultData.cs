/*
 * Carries a ServiceState string inside the request envelope, not the error-response base.
 */
using System;
using Newtonsoft.Json;

namespace CYRORIO.Agent.Models
{
    public class GetServiceInfoResultData: BaseRequestData
    {
        public String ServiceState { get; set; }
    }
}
