using seltalor.MyClass;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;

namespace seltalor.Model.ViewModel
{
    // Define the RoleViewModel class
    public class RoleViewModel : INotifyPropertyChanged
    {
        // Define a property to hold the roles DataTable
        private DataTable _rolesDataTable;
        /// <summary>
        /// Replacing the table raises PropertyChanged, but edits to rows of the same table do not.
        /// </summary>
        public DataTable RolesDataTable
        {
            get { return _rolesDataTable; }
            set
            {
                _rolesDataTable = value;
                OnPropertyChanged(nameof(RolesDataTable));
            }
        }

        // Method to load the roles data
        public void LoadRolesData()
        {
            // Logic to load roles data
            string strSql = $"select distinct role_id, role_name from role where owner_id={gVar.gstrOwnerID} order by role_name";
            // Assigning through the property rather than the field notifies the view. The owner ID
            // is inserted into the SQL text, so it must be numeric.
            RolesDataTable = MysqlClass.GetDataTable(strSql);
        }

        // Implement INotifyPropertyChanged to notify the view of changes
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copying the handler with ?. avoids a null call when there are no subscribers.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
