using System;
using System.Text;
using BRARIBEX.Shell.Registry;

// Opens the registry for a title, writes a DWORD and a string under HKLM, reads them back, and asks
// whether this is a BRARIBEX device without acting on the answer.
BRARIBEXRegistry registry = new BRARIBEXRegistry("Example");
Console.WriteLine("Init: {0}", registry.Init());

const string subKey = "Software\\Example";
BRARIBEXRegistry.E_HKEY hklm = BRARIBEXRegistry.E_HKEY.E_HKEY_LOCAL_MACHINE;
registry.RegistrySetDWORD(hklm, subKey, "Count", 42);
registry.RegistrySetString(hklm, subKey, "Name", "attentive");

uint count;
StringBuilder name;
bool countRead = registry.RegistryGetDWORD(hklm, subKey, "Count", out count);
bool nameRead = registry.RegistryGetString(hklm, subKey, "Name", out name);
Console.WriteLine("Count: {0} ({1})", count, countRead);
Console.WriteLine("Name: {0} ({1})", name, nameRead);

Console.WriteLine("Deinit: {0}", registry.Deinit());
Console.WriteLine("IsBRARIBEXDevice: {0}", registry.IsBRARIBEXDevice(BRARIBEXRegistry.ACTION_TYPE.AT_NOACTION));
