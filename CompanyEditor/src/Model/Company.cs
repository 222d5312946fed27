/*
 * One company of a top level directory: its alias and name from Companies.ini or Companies.xml,
 * whether it is chosen (IsActive) and which add-on features it uses. Every change is announced, so
 * the models can mark themselves dirty and keep one active company on a single-company site.
 */
using System.ComponentModel;

namespace CompanyEditor.Model
{
    public class Company : INotifyPropertyChanged
    {
        #region Instance Fields
        bool _isActive;
        bool _useCustomerConnect;
        bool _useSmartAlerts;
        bool _useNROIntegration;
        #endregion


        #region Properties

        public string Alias { get; private set; }

        public string Name { get; private set; }

        public bool IsActive
        {
            get { return _isActive; }
            set { SetField(ref _isActive, value, "IsActive"); }
        }

        public bool UseCustomerConnect
        {
            get { return _useCustomerConnect; }
            set { SetField(ref _useCustomerConnect, value, "UseCustomerConnect"); }
        }

        public bool UseSmartAlerts
        {
            get { return _useSmartAlerts; }
            set { SetField(ref _useSmartAlerts, value, "UseSmartAlerts"); }
        }

        public bool UseNROIntegration
        {
            get { return _useNROIntegration; }
            set { SetField(ref _useNROIntegration, value, "UseNROIntegration"); }
        }

        #endregion


        public static Company CreateCompany(string alias, bool isActive, string name, bool useCustomerConnect, bool useSmartAlerts, bool useNROIntegration)
        {
            return new Company
            {
                Alias = alias,
                Name = name,
                _isActive = isActive,
                _useCustomerConnect = useCustomerConnect,
                _useSmartAlerts = useSmartAlerts,
                _useNROIntegration = useNROIntegration
            };
        }


        #region INotifyPropertyChanged member
        public event PropertyChangedEventHandler PropertyChanged;

        void SetField(ref bool field, bool value, string propertyName)
        {
            if (field != value)
            {
                field = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }
        #endregion
    }
}
