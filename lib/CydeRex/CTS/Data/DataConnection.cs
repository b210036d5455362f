/*
 * A named connect string, fixed at construction; ConnectionProfile keys its Connections dictionary
 * by such names.
 */
namespace CTS.Data
{
    public class DataConnection
    {
        public DataConnection(string name, string connectString)
        {
            Name = name;
            ConnectString = connectString;
        }

        public string Name { get; private set; }
        public string ConnectString { get; private set; }
    }
}
