/*
 * Validation attribute that extends the required-dependency check by also requiring the value to
 * be a non-blank string naming an existing path.
 */
using CYRORIO.TrayApp.TorbeRo.Base.IO;

namespace TorbeRo.Shared.DynamicProxies.Attributes
{
    [System.Reflection.Obfuscation]
    class PathExistDependAttribute : RequiredDependAttribute, IDependAttribute
    {
        public PathExistDependAttribute(string dependentProperty, object targetValue)
            : base(dependentProperty, targetValue)
        {
        }

        public override bool IsValid(object value)
        {
            if (base.IsValid(value) == false)
                return false;
            var path = value as string;
            if (string.IsNullOrWhiteSpace(path) == true)
                return false;
            // Surrounding whitespace is trimmed before the existence check is made.
            path = path.Trim();

            return CBPath.PathSpecificExist(path);

        }
    }
}
