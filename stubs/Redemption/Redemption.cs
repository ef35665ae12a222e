// Stand-in for the Redemption type library over Outlook's message store; Outlook and the library
// can't be had here. Only the members that OutlookToXML calls. The store is one XML file named by
// the environment variable RDO_STORE:
// <Store><Folder Name="…" DefaultItemType="…"><Item …one attribute per property…/></Folder></Store>
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;

namespace Redemption
{
    public interface IUnknown { }

    public class RDOSession : IUnknown
    {
        private XmlDocument Store;

        /// <summary>Called by the class factory of rdo.c for each new session.</summary>
        public static IntPtr CreateInstance()
        {
            return Marshal.GetIUnknownForObject(new RDOSession());
        }

        public void Logon()
        {
            Store = new XmlDocument();
            Store.Load(Environment.GetEnvironmentVariable("RDO_STORE"));
        }

        public RDOFolder GetFolderFromPath(string Path)
        {
            foreach (XmlElement Folder in Store.DocumentElement.GetElementsByTagName("Folder"))
                if (Folder.GetAttribute("Name") == Path)
                    return new RDOFolder(Folder);
            throw new COMException("Could not open folder " + Path);
        }
    }

    public class RDOFolder
    {
        public int DefaultItemType;
        public ArrayList Items = new ArrayList();

        internal RDOFolder(XmlElement Folder)
        {
            DefaultItemType = int.Parse(Folder.GetAttribute("DefaultItemType"));
            foreach (XmlElement Element in Folder.GetElementsByTagName("Item"))
            {
                object Item = DefaultItemType == 2 ? (object)new RDOContactItem() : new RDOAppointmentItem();
                foreach (XmlAttribute Property in Element.Attributes)
                {
                    FieldInfo Field = Item.GetType().GetField(Property.Name);
                    if (Field != null)
                        Field.SetValue(Item, Convert.ChangeType(Property.Value, Field.FieldType, CultureInfo.InvariantCulture));
                }
                Items.Add(Item);
            }
        }
    }

    public class RDOContactItem
    {
        public string FullName, CompanyName, Email1Address, BusinessTelephoneNumber;
    }

    public class RDOAppointmentItem
    {
        public DateTime Start, End;
        public string Subject, Location;
    }
}
