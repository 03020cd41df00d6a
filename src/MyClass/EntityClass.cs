/*
 * Pairs an integer EntityID with an EntityName as plain settable properties, without logic.
 */
using System.Windows;
using System.Windows.Controls;
using MySql.Data.MySqlClient;

namespace seltalor.MyClass
{
    class EntityClass
    {
        public int EntityID { get; set; }
        public string EntityName { get; set; }
    }
}
