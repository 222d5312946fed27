/*
 * A CounterPoint top level directory (the folder holding Companies.ini and Registration.ini): its
 * path, site type, serial number and companies. Two instances with the same path are equal, so a
 * directory is listed once; AddCompany merges by alias, so companies read from Companies.ini do not
 * repeat those already loaded from Companies.xml.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace CompanyEditor.Model
{
    public class TopLevelDirectory : INotifyPropertyChanged
    {
        #region Instance Fields
        int _siteType;
        string _serialNumber;
        #endregion


        #region Properties

        public string TldPath { get; private set; }

        public int SiteType
        {
            get { return _siteType; }
            set
            {
                if (value != _siteType)
                {
                    _siteType = value;
                    OnNotifyPropertyChanged("SiteType");
                }
            }
        }

        public string SerialNumber
        {
            get { return _serialNumber; }
            set
            {
                if (value != _serialNumber)
                {
                    _serialNumber = value;
                    OnNotifyPropertyChanged("SerialNumber");
                }
            }
        }

        public ObservableCollection<Company> Companies { get; private set; }

        #endregion


        #region Constructor

        public TopLevelDirectory(string path)
        {
            TldPath = path;
            Companies = new ObservableCollection<Company>();
        }

        public static TopLevelDirectory CreateTopLevelDirectory(string path, string serialNumber, int siteType)
        {
            return new TopLevelDirectory(path) { _serialNumber = serialNumber, _siteType = siteType };
        }

        #endregion


        /// <summary>
        /// Adds the company unless one with the same alias is already listed.
        /// </summary>
        public void AddCompany(Company company)
        {
            if (!Companies.Any(x => String.Equals(x.Alias, company.Alias, StringComparison.OrdinalIgnoreCase)))
            {
                Companies.Add(company);
            }
        }

        public override bool Equals(object obj)
        {
            TopLevelDirectory other = obj as TopLevelDirectory;
            return other != null && String.Equals(TldPath, other.TldPath, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return (TldPath ?? String.Empty).ToUpperInvariant().GetHashCode();
        }


        #region INotifyPropertyChanged member
        public event PropertyChangedEventHandler PropertyChanged;

        void OnNotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
