/*
 * Holds the settings for one module repository: provider, path, machine, user name, password and
 * ten generic slots named One to Ten. Every setter stores its value and then raises
 * PropertyChanged. The property name comes from the running setter through reflection, so it never
 * has to be typed out. In DEBUG builds each raised name is first checked against the object's real
 * properties. ShellPath is a read-only alias of ModulePath.
 */
using PriraVik.Client.Common;
using PriraVik.Encryption;
using System;
using System.ComponentModel;
using System.Dynamic;
using System.Reflection;
using System.Security.Cryptography;

namespace PriraVik.Client.Infrastructure.ModuleRepository
{
    [Serializable]
    public class ModuleRepositorySettingItem : INotifyPropertyChanged
    {

        #region Properties

        private string _UniqueID;
        public string UniqueID
        {
            get
            {
                return _UniqueID;
            }
            set
            {
                _UniqueID = value;
                // Inside the setter the current method is named set_UniqueID. Substring(4) drops
                // the four-character "set_" prefix and leaves "UniqueID", and the same line yields
                // the right name in every setter below.
                OnPropertyChanged(MethodInfo.GetCurrentMethod().Name.Substring(4));
            }
        }

        private string _Description;
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                _Description = value;
                OnPropertyChanged(MethodInfo.GetCurrentMethod().Name.Substring(4));
            }

        }
        private string _ProviderName;
        public string ProviderName
        {
            get { return _ProviderName; }
            set
            {
                _ProviderName = value;
                OnPropertyChanged(MethodInfo.GetCurrentMethod().Name.Substring(4));
            }

        }

        private string _ModulePath;
        public string ModulePath
        {
            get { return _ModulePath; }
            set
            {
                _ModulePath = value;
                OnPropertyChanged(MethodInfo.GetCurrentMethod().Name.Substring(4));
            }
        }



        private string _MachineName;

        public string MachineName
        {
            get { return _MachineName; }
            set
            {

                _MachineName = value;
                OnPropertyChanged(MethodInfo.GetCurrentMethod().Name.Substring(4));
            }

        }

        private string _UserName;

        public string UserName
        {
            get { return _UserName; }
            set
            {
                _UserName = value;
                OnPropertyChanged(MethodInfo.GetCurrentMethod().Name.Substring(4));
            }
        }

        private string _Password;

        public string Password
        {
            get { return _Password; }
            set
            {

                _Password = value;
                OnPropertyChanged(MethodInfo.GetCurrentMethod().Name.Substring(4));
            }
        }

        private string _One;

        public string One
        {
            get { return _One; }
            set
            {

                _One = value;
                OnPropertyChanged(MethodInfo.GetCurrentMethod().Name.Substring(4));
            }
        }

        private string _Two;

        public string Two
        {
            get { return _Two; }
            set
            {

                _Two = value;
                OnPropertyChanged(MethodInfo.GetCurrentMethod().Name.Substring(4));
            }
        }

        private string _Three;

        public string Three
        {
            get { return _Three; }
            set
            {

                _Three = value;
                OnPropertyChanged(MethodInfo.GetCurrentMethod().Name.Substring(4));
            }
        }

        private string _Four;

        public string Four
        {
            get { return _Four; }
            set
            {

                _Four = value;
                OnPropertyChanged(MethodInfo.GetCurrentMethod().Name.Substring(4));
            }
        }

        private string _Five;

        public string Five
        {
            get { return _Five; }
            set
            {
                _Five = value;
                OnPropertyChanged(MethodInfo.GetCurrentMethod().Name.Substring(4));
            }
        }

        private string _Six;

        public string Six
        {
            get { return _Six; }
            set
            {
                _Six = value;
                OnPropertyChanged(MethodInfo.GetCurrentMethod().Name.Substring(4));
            }
        }

        private string _Seven;


        public string Seven
        {
            get { return _Seven; }
            set
            {
                _Seven = value;
                OnPropertyChanged(MethodInfo.GetCurrentMethod().Name.Substring(4));
            }
        }


        /// <summary>
        /// _Nine is declared here and _Eight below Eight, yet each property reads and writes its
        /// matching field.
        /// </summary>
        private string _Nine;

        public string Eight
        {
            get { return _Eight; }
            set
            {
                _Eight = value;
                OnPropertyChanged(MethodInfo.GetCurrentMethod().Name.Substring(4));
            }
        }

        private string _Eight;

        public string Nine
        {
            get { return _Nine; }
            set
            {
                _Nine = value;
                OnPropertyChanged(MethodInfo.GetCurrentMethod().Name.Substring(4));
            }
        }

        private string _Ten;

        public string Ten
        {
            get { return _Ten; }
            set
            {

                _Ten = value;
                OnPropertyChanged(MethodInfo.GetCurrentMethod().Name.Substring(4));
            }

        }

        /// <summary>
        /// Has no setter and raises no change event of its own. A change to ModulePath raises only
        /// "ModulePath", so listeners never get a change for this name.
        /// </summary>
        public string ShellPath
        {
            get
            {
                return this.ModulePath;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Each assignment raises PropertyChanged, but no handler can be attached yet. UniqueID
        /// gets a new GUID. XmlSerializer builds objects through this constructor and then sets the
        /// stored properties, so a saved UniqueID replaces the fresh one.
        /// </summary>
        public ModuleRepositorySettingItem()
        {
            this.ProviderName = "";
            this.ModulePath = "";
            this.MachineName = "";
            this.UserName = "";
            this.Password = "";
            this.One = "";
            this.Two = "";
            this.Three = "";
            this.Four = "";
            this.Five = "";
            this.Six = "";
            this.Seven = "";
            this.Eight = "";
            this.Nine = "";
            this.Ten = "";
            Description = "";
            UniqueID = Guid.NewGuid().ToString();
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Conditional("DEBUG") removes every call to this method when DEBUG is not defined.
        /// Release builds therefore skip the TypeDescriptor lookup entirely.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        [System.Diagnostics.DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real,  
            // public, instance property on this object.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                string msg = "Invalid property name: " + propertyName;

                // ThrowOnInvalidPropertyName is false unless a derived class sets it. By default a
                // wrong name only builds the message and nothing is thrown.
                if (this.ThrowOnInvalidPropertyName)
                    throw new Exception(msg);
            }
        }

        protected bool ThrowOnInvalidPropertyName { get; set; }

        protected void OnPropertyChanged(string propertyName)
        {
            this.VerifyPropertyName(propertyName);

            // Copying the delegate to a local means a handler removed on another thread, between
            // the null check and the call, cannot cause a null reference.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }



        #endregion
    }
}
