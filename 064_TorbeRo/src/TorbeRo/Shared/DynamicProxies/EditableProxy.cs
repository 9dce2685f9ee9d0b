using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Dynamic;
using System.Reflection;

namespace TorbeRo.Shared.DynamicProxies
{
    /// <summary>
    /// A <see cref="DynamicProxy">proxy</see> that implements <see cref="IEditableObject">editable object</see> pattern for proxied class
    /// </summary>
    //ReSharper disable once HollowTypeName
    [Obfuscation]
    public class EditableProxy : DynamicProxy, IEditableObject
    {
        #region Private Service Class
        /// <summary>
        /// Per-edit store holding the value each property had before its first set in the edit,
        /// plus the values staged since.
        /// </summary>
        private class BackupState
        {
            #region Public Properties
            /// <summary>
            /// Gets the stored original properties values
            /// </summary>
            public Dictionary<string, object> OriginalValues { get; private set; }

            /// <summary>
            /// Gets the stored new properties values
            /// </summary>
            public Dictionary<string, object> NewValues { get; private set; }
            #endregion

            #region Constructors
            /// <summary>
            /// Constructs a new BackupState class
            /// </summary>
            public BackupState()
            {
                OriginalValues = new Dictionary<string, object>();
                NewValues = new Dictionary<string, object>();
            }
            #endregion

            #region Public methods
            /// <summary>
            /// Adds the original property value if it is not stored yet
            /// </summary>
            /// <param name="propertyName">The property name to set</param>
            /// <param name="value">The original value of the property</param>
            public void SetOriginalValue(string propertyName, object value)
            {
                // Only the first value is kept, so repeated sets within one edit still restore the
                // pre-edit value on cancel.
                if (!OriginalValues.ContainsKey(propertyName))
                {
                    OriginalValues.Add(propertyName, value);
                }

            }

            /// <summary>
            /// Sets or adds the new property value
            /// </summary>
            /// <param name="propertyName">Then property name to set</param>
            /// <param name="value">The new value of property</param>
            public void SetNewValue(string propertyName, object value)
            {
                // Setting a property back to its original drops the staged entry, so IsChanged can
                // return to false. Equals(object, object) also copes with null values.
                if (OriginalValues.ContainsKey(propertyName) && Equals(OriginalValues[propertyName], value))
                {
                    if (NewValues.ContainsKey(propertyName))
                    {
                        NewValues.Remove(propertyName);
                    }
                    return;
                }

                if (NewValues.ContainsKey(propertyName))
                {
                    // The same value again is already staged and stays so.
                    if (Equals(NewValues[propertyName], value))
                    {
                        return;
                    }
                    NewValues[propertyName] = value;
                    return;
                }

                NewValues.Add(propertyName, value);
            }
            #endregion
        }
        #endregion

        #region Private Fields
        private BackupState m_editBackup;
        #endregion

        #region Protected Methods
        /// <summary>
        /// Sets a property on the proxied object
        /// </summary>
        /// <param name="propertyName">The name of the property to set</param>
        /// <param name="value">The value of the specified property</param>
        protected override void SetMember(string propertyName, object value)
        {
            // While editing, the proxied object is not written; values are staged in the backup
            // instead.
            if (IsEditing)
            {
                // The original must be read before staging so SetNewValue can compare against it.
                // Names starting with "this_" are read from the proxy itself rather than from the
                // proxied object.
                m_editBackup.SetOriginalValue(propertyName,
                    GetPropertyInfo(propertyName).GetValue(propertyName.StartsWith("this_") ? this : ProxiedObject, null));
                m_editBackup.SetNewValue(propertyName, value);

                RaisePropertyChanged(propertyName);
                // Staging can add or drop an entry, so IsChanged may have flipped.
                RaisePropertyChanged("IsChanged");
            }
            else
            {
                base.SetMember(propertyName, value);
            }
        }

        /// <summary>
        /// Gets the value of the specified property
        /// </summary>
        /// <param name="propertyName">The property name to get</param>
        /// <returns>The value of the specified property</returns>
        protected override object GetMember(string propertyName)
        {
            // Staged values take precedence over the proxied object while an edit is open.
            if (IsEditing && m_editBackup.NewValues.ContainsKey(propertyName) )
            {
                return m_editBackup.NewValues[propertyName];
            }
            return base.GetMember(propertyName);

        }
        #endregion


        #region Constructors
        /// <summary>
        /// Constructs a new EditableProxy class
        /// </summary>
        public EditableProxy() { }
        
        /// <summary>
        /// Constructs a new EditableProxy class proxing the specified <see cref="object"/>
        /// </summary>
        /// <param name="proxiedObject">The object to be proxied by the <see cref="EditableProxy"/></param>
        public EditableProxy(object proxiedObject)
            : base(proxiedObject)
        {}
        #endregion

        #region Public Methods
        /// <summary>
        /// Allows custom action for the specified <see cref="ConvertBinder"/> being
        /// invoked against this instance. 
        /// </summary>
        /// <param name="binder">Provides information about the conversion operation</param>
        /// <param name="result">When this method returns, contains the result of the conversion
        /// operation.  If the operation cannot be performed, false is
        /// returned and result should be null.</param>
        /// <returns><c>true</c> if the operation is successful, <c>false</c> otherwise</returns>
        public override bool TryConvert(ConvertBinder binder, out object result)
        {
            // Converting the dynamic proxy to IEditableObject yields the proxy, not the proxied
            // object, so edits keep going through the staging logic.
            if (binder.Type == typeof(IEditableObject))
            {
                result = this;
                return true;
            }
            return base.TryConvert(binder, out result);
        }
        #endregion

        #region IEditableObject Members
        /// <summary>
        /// Begins an edit on an object.
        /// </summary>
        public virtual void BeginEdit()
        {
            // A second BeginEdit keeps the open edit and its staged values; there is only one
            // level of transaction.
            if (IsEditing)
            {
                return;
            }
            m_editBackup = new BackupState();
        }

        /// <summary>
        /// Discards changes since the last call to <see cref="BeginEdit"/>
        /// </summary>
        public virtual void CancelEdit()
        {
            if (!IsEditing)
            {
                return;
            }
            var backup = m_editBackup;
            // The backup is cleared before replaying, so SetMember writes through to the object
            // instead of staging again. Overrides of SetMember, such as validation, run for each
            // replayed value.
            m_editBackup = null;

            foreach (var keyPair in backup.OriginalValues)
            {
                SetMember(keyPair.Key, keyPair.Value);
            }

        }

        /// <summary>
        /// Pushes changes since the last <see cref="BeginEdit"/>  or <see cref="IBindingList.AddNew"/> call into the underlying object
        /// </summary>
        public virtual void EndEdit()
        {
            if (!IsEditing)
            {
                return;
            }
            var backup = m_editBackup;
            // Cleared first for the same reason as in CancelEdit. Only staged values are written;
            // a property set back to its original has no entry in NewValues and is not written.
            m_editBackup = null;

            foreach (var keyPair in backup.NewValues)
            {
                SetMember(keyPair.Key, keyPair.Value);
            }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the value indicating whether proxied object is inside edit transaction
        /// </summary>
        public bool IsEditing
        {
            get
            {
                return m_editBackup != null;
            }
        }

        /// <summary>
        /// Gets value indicating whether proxied object values were changed since edit transaction was started
        /// </summary>
        public bool IsChanged
        {
            get
            {
                // Always false outside an edit.
                return IsEditing && m_editBackup.NewValues.Count > 0;
            }
        }
        #endregion        
    }
}
