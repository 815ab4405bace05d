/*
 * Holds a named datacenter and its compute resources, keeping resource names unique. Adding a
 * resource whose name is already listed leaves the list unchanged and returns the stored entry.
 */
using System.Collections.Generic;
namespace ZenneTo
{
    public class MyDatacenter
    { 
        public string _name { get; }
        public List<MyComputerResource> _computerResource { get; }

        public MyDatacenter(string name)
        {
            _name = name;
            _computerResource = new List<MyComputerResource>();
        }

        public MyComputerResource addComputerResource(MyComputerResource computerResource)
        {
            MyComputerResource foundComputerResource = _computerResource.Find(x => x._name.Equals(computerResource._name));
            // When the name is new, the argument itself is stored and returned, so callers always
            // get the instance held in the list.
            if (foundComputerResource == null)
            {
                _computerResource.Add(computerResource);
                foundComputerResource = computerResource;
            }
            return foundComputerResource;
        }
    }
}
