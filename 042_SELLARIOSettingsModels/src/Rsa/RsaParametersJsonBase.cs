/*
 * Shared optional modification time for both RSA key JSON shapes.
 */
using System;

namespace SELLARIO.Settings.Models.Rsa
{
    public class RsaParametersJsonBase
    {
        public DateTime? LastModified { get; set; }
    }
}
