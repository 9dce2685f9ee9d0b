using System.ComponentModel;
using System.Dynamic;
using System.Reflection;

namespace TorbeRo.Shared.DynamicProxies
{
    /// <summary>Exposes the public properties of <see cref="ProxiedObject"/> as dynamic members (so WPF binds to them);
    /// a name prefixed "this_" is a property of the proxy itself.</summary>
    [Obfuscation]
    public class DynamicProxy : DynamicObject, INotifyPropertyChanged
    {
        private const string OwnPrefix = "this_";

        public DynamicProxy() { }

        public DynamicProxy(object proxiedObject) => ProxiedObject = proxiedObject;

        public object ProxiedObject { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected PropertyInfo GetPropertyInfo(string propertyName) => propertyName.StartsWith(OwnPrefix)
            ? GetType().GetProperty(propertyName.Substring(OwnPrefix.Length))
            : ProxiedObject.GetType().GetProperty(propertyName);

        private object Target(string propertyName) => propertyName.StartsWith(OwnPrefix) ? this : ProxiedObject;

        protected virtual void SetMember(string propertyName, object value)
        {
            GetPropertyInfo(propertyName).SetValue(Target(propertyName), value, null);
            RaisePropertyChanged(propertyName);
        }

        protected virtual object GetMember(string propertyName) => GetPropertyInfo(propertyName).GetValue(Target(propertyName), null);

        public bool TryGetMember(string propertyName, out object result)
        {
            var found = GetPropertyInfo(propertyName) != null;
            result = found ? GetMember(propertyName) : null;
            return found;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result) => TryGetMember(binder.Name, out result);

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            if (GetPropertyInfo(binder.Name) == null)
            {
                return false;
            }
            SetMember(binder.Name, value);
            return true;
        }

        public override bool TryConvert(ConvertBinder binder, out object result)
        {
            if (binder.Type.IsInstanceOfType(ProxiedObject))
            {
                result = ProxiedObject;
                return true;
            }
            return base.TryConvert(binder, out result);
        }
    }
}
