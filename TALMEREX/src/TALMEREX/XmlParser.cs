/*
 * Turns the XmlDocuments returned by SoapManager into arrays of MachineInfo and ItemInfo. Both
 * methods take the document's first child node as the root, walk its children in document order,
 * and copy text or attribute values into new objects, parsing numbers, Windows file times and
 * booleans. In GetMachines every expected element must exist, while GetItems requires only the
 * Name, ModificationDate and Size attributes. Empty text leaves a property at its default.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace TALMEREX
{
    internal static class XmlParser
    {
        public static MachineInfo[] GetMachines(XmlDocument doc)
        {
            // This default is used for every machine when RegEndDate is empty: one year after the
            // current local time.
            DateTime end = DateTime.Now.AddYears(1);
            // ChildNodes[0] must be the root element; a leading XML declaration or comment would
            // make it a different node, and SelectSingleNode would not find RegEndDate.
            if (!string.IsNullOrEmpty(doc.ChildNodes[0].SelectSingleNode("RegEndDate").InnerText))
                end = DateTime.FromFileTime(long.Parse(doc.ChildNodes[0].SelectSingleNode("RegEndDate").InnerText));
            List<MachineInfo> items = new List<MachineInfo>();
            XmlNode xmlItems = doc.ChildNodes[0].SelectSingleNode("Machines");
            
            // Each child of Machines becomes one MachineInfo, in document order; an empty Machines
            // element yields an empty array.
            foreach (XmlNode child in xmlItems.ChildNodes)
            {
                MachineInfo m = new MachineInfo();

                // This pattern is used for every numeric field. Empty text leaves 0, non-numeric
                // text throws FormatException from int.Parse, and a missing element throws
                // NullReferenceException because SelectSingleNode returns null.
                if (!string.IsNullOrEmpty(child.SelectSingleNode("ID").InnerText))
                    m.Id = int.Parse(child.SelectSingleNode("ID").InnerText);

                if (!string.IsNullOrEmpty(child.SelectSingleNode("UserID").InnerText))
                    m.UserId = int.Parse(child.SelectSingleNode("UserID").InnerText);

                m.MachineName = child.SelectSingleNode("MachineName").InnerText;
                m.MachineGUID = child.SelectSingleNode("MachineGUID").InnerText;
                m.SystemAccount = child.SelectSingleNode("SystemAccount").InnerText;
                m.ActiveDirectory = child.SelectSingleNode("ActiveDirectory").InnerText;
                if (!string.IsNullOrEmpty(child.SelectSingleNode("OriginalMachineSize").InnerText))
                    m.OriginalMachineSize = long.Parse(child.SelectSingleNode("OriginalMachineSize").InnerText);
                if (!string.IsNullOrEmpty(child.SelectSingleNode("CompressedMachineSize").InnerText))
                    m.CompressedMachineSize = long.Parse(child.SelectSingleNode("CompressedMachineSize").InnerText);
                if (!string.IsNullOrEmpty(child.SelectSingleNode("MachineSizeCost").InnerText))
                    m.MachineSizeCost = long.Parse(child.SelectSingleNode("MachineSizeCost").InnerText);
                m.Status = child.SelectSingleNode("Status").InnerText;
                m.IPAddress = child.SelectSingleNode("IPAddress").InnerText;
                m.Proxy = child.SelectSingleNode("Proxy").InnerText;
                m.Mac = child.SelectSingleNode("MAC").InnerText;
                m.WinVersion = child.SelectSingleNode("WinVersion").InnerText;
                m.ComputerType = child.SelectSingleNode("ComputerType").InnerText;
                // File-time values convert with DateTime.FromFileTime to local time; a negative
                // number throws ArgumentOutOfRangeException.
                if (!string.IsNullOrEmpty(child.SelectSingleNode("BackupDate").InnerText))
                    m.BackupDate = DateTime.FromFileTime(long.Parse(child.SelectSingleNode("BackupDate").InnerText));
                if (!string.IsNullOrEmpty(child.SelectSingleNode("RestoreDate").InnerText))
                    m.RestoreDate = DateTime.FromFileTime(long.Parse(child.SelectSingleNode("RestoreDate").InnerText));
                if (!string.IsNullOrEmpty(child.SelectSingleNode("LastActionDate").InnerText))
                    m.LastActionDate = DateTime.FromFileTime(long.Parse(child.SelectSingleNode("LastActionDate").InnerText));
                
                if (!string.IsNullOrEmpty(child.SelectSingleNode("ProtectionLevel").InnerText))
                    m.ProtectionLevel = int.Parse(child.SelectSingleNode("ProtectionLevel").InnerText);
                
                m.Email = child.SelectSingleNode("Email").InnerText;

                // bool.Parse accepts True or False ignoring case and surrounding spaces; 1 or 0
                // would throw FormatException.
                if (!string.IsNullOrEmpty(child.SelectSingleNode("IspolicyUpdate").InnerText))
                    m.IspolicyUpdate = bool.Parse(child.SelectSingleNode("IspolicyUpdate").InnerText);

                if (!string.IsNullOrEmpty(child.SelectSingleNode("IsMachinePaused").InnerText))
                    m.IsMachinePaused = bool.Parse(child.SelectSingleNode("IsMachinePaused").InnerText);

                if (!string.IsNullOrEmpty(child.SelectSingleNode("IsMachineUpdate").InnerText))
                    m.IsMachineUpdate = bool.Parse(child.SelectSingleNode("IsMachineUpdate").InnerText);
                
                m.RemoteRestore = child.SelectSingleNode("RemoteRestore").InnerText;

                if (!string.IsNullOrEmpty(child.SelectSingleNode("CreateDate").InnerText))
                    m.CreateDate = DateTime.FromFileTime(long.Parse(child.SelectSingleNode("CreateDate").InnerText));

                m.TimeLinePassword = child.SelectSingleNode("TimeLinePassword").InnerText;
                if (!string.IsNullOrEmpty(child.SelectSingleNode("Flag").InnerText))
                    m.Flag = int.Parse(child.SelectSingleNode("Flag").InnerText);
                m.RegEndDate = end;
                items.Add(m);
            }
            return items.ToArray();
        }

        public static ItemInfo[] GetItems(XmlDocument doc)
        {
            List<ItemInfo> items = new List<ItemInfo>();
            // Non-Item children are skipped, and the ItemInfo created for them is discarded.
            foreach (XmlNode child in doc.ChildNodes[0].ChildNodes)
            {
                ItemInfo info = new ItemInfo();
                if (child.Name == "Item")
                {
                    // Name, ModificationDate and Size are required. A missing attribute makes the
                    // indexer return null, the .Value read throws, and the whole call fails rather
                    // than skipping that item.
                    info.Name = child.Attributes["Name"].Value;
                    if (!string.IsNullOrEmpty(child.Attributes["ModificationDate"].Value))
                        info.ModificationDate = DateTime.FromFileTime(long.Parse(child.Attributes["ModificationDate"].Value));
                    // Each optional attribute is read in its own try block, so a missing or
                    // unparsable one leaves that property at its default without affecting the
                    // others.
                    try
                    {
                        info.UUID = child.Attributes["UUID"].Value;
                    }
                    catch { }
                    try
                    {
                        info.ParentUUID = child.Attributes["ParentUUID"].Value;
                    }
                    catch { }
                    try
                    {
                        info.RelativePath = child.Attributes["RelativePath"].Value;
                    }
                    catch { }
                    try
                    {
                        info.RelativeIndex = child.Attributes["RelativeIndex"].Value;
                    }
                    catch { }
                    try
                    {
                        // Exactly 1 gives true; 0, 2 or text that fails int.Parse leaves false.
                        info.IsBlockLevel = int.Parse(child.Attributes["IsBlockLevel"].Value) == 1 ? true : false;
                    }
                    catch { }
                    try
                    {
                        if (!string.IsNullOrEmpty(child.Attributes["Flags"].Value))
                        {
                            // Tests bit 0x4 only: Flags 6 gives 6 & 4 = 4, a folder, while Flags 3
                            // gives 0, not a folder; other bits are ignored.
                            int value = int.Parse(child.Attributes["Flags"].Value) & (0x4);
                            info.IsFolder = (value == 0x4);
                        }
                    }
                    catch { }
                    try
                    {
                        info.VersionNumber = child.Attributes["VersionNumber"].Value;
                    }
                    catch { }
                    // Size is parsed as 64-bit. Empty leaves 0, and text beyond the long range
                    // throws OverflowException, aborting the whole list.
                    if (!string.IsNullOrEmpty(child.Attributes["Size"].Value))
                        info.Size = long.Parse(child.Attributes["Size"].Value);
                    items.Add(info);
                }
            }
            return items.ToArray();
        }
    }
}
