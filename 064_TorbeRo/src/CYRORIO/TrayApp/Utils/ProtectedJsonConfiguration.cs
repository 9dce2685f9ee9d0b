using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Configuration.Json;

namespace CYRORIO.Agent.Common.Helpers
{
    public static class ProtectedJsonConfigurationExtensions
    {
        /// <summary>A JSON file (reloaded on change) whose values under keys matching <paramref name="keyPattern"/> are
        /// Base64 DPAPI-protected data, unprotected with <paramref name="entropy"/> in <paramref name="scope"/>.</summary>
        public static IConfigurationBuilder AddProtectedJsonFile(this IConfigurationBuilder builder, string path, bool optional, byte[] entropy, DataProtectionScope scope, Regex keyPattern)
        {
            return builder.Add<ProtectedJsonConfigurationSource>(source =>
            {
                source.Path = path;
                source.Optional = optional;
                source.ReloadOnChange = true;
                source.Entropy = entropy;
                source.Scope = scope;
                source.KeyPattern = keyPattern;
            });
        }
    }

    public class ProtectedJsonConfigurationSource : JsonConfigurationSource
    {
        public byte[] Entropy { get; set; }
        public DataProtectionScope Scope { get; set; }
        public Regex KeyPattern { get; set; }

        public override IConfigurationProvider Build(IConfigurationBuilder builder)
        {
            EnsureDefaults(builder);
            return new ProtectedJsonConfigurationProvider(this);
        }
    }

    public class ProtectedJsonConfigurationProvider : JsonConfigurationProvider
    {
        private readonly ProtectedJsonConfigurationSource _source;

        public ProtectedJsonConfigurationProvider(ProtectedJsonConfigurationSource source) : base(source) => _source = source;

        public override void Load(Stream stream)
        {
            base.Load(stream);
            foreach (var key in Data.Keys.Where(key => _source.KeyPattern.IsMatch(key) && !string.IsNullOrEmpty(Data[key])).ToList())
            {
                Data[key] = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(Data[key]), _source.Entropy, _source.Scope));
            }
        }
    }
}
