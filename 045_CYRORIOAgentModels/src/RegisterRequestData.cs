/*
 * Defines a registration request made of the shared request envelope fields alone.
 */
using Newtonsoft.Json;

namespace CYRORIO.Agent.Models
{
    public class RegisterRequestData: BaseRequestData
    {
    
    }
}
