// Does the device lighting host's part for the Philips Hue resolver: loads its package into the host's
// container and runs each job once. Arguments: storage folder, active Hue group.
using System;
using System.IO;
using Contract.Common;
using Contract.LightingEffectsLib;
using DeviceLightingHost;
using Resolver.Storage.LightingPhilipsHue;

// Builds a host over a storage folder with the Philips Hue resolver package and registers the
// lighting feature for device 769. It then drives the resolver through adding two profiles,
// storing and reading an effect, switching, duplicating, adding under the host's current profile
// and reading the active light pack, printing each result. The steps depend on their order: Get
// and OnDuplicateProfile read what Set stored for the first profile, and GetActiveLightPac reads
// the file written just before it.
var root = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "hue-host");
var host = new Host(root, new LightingPhilipsHueDataResolverPackage());
host.Hue.ActiveGroup = args.Length > 1 ? args[1] : "Living room";

var hue = new Device { Product_ID = 769 };
host.Features.Register(hue, LightingEffects._id);
Profile NewProfile() => new Profile { ProfileId = Guid.NewGuid(), Device = hue, Feature = new Feature() };
LightingEffects EffectOf(Profile profile)
{
    var effects = new LightingEffects { Device = hue };
    effects.Devices.Add(hue);
    effects.Profiles.Add(profile);
    return effects;
}
// The null-conditional reads make a null result print as "job: /" rather than throw.
void Print(string job, LightingEffects effects) => Console.WriteLine($"{job}: {effects?.Mode}/{effects?.Effect}");

var resolver = host.Resolver;
Profile first = NewProfile(), second = NewProfile();
// The first profile has no previous one, so null is passed; the second names the first as its
// previous profile.
resolver.OnAddProfile(first, null);
resolver.OnAddProfile(second, first);

var breathing = EffectOf(first);
breathing.Mode = "basic";
breathing.Effect = "breathing";
Console.WriteLine($"Set: {resolver.Set(breathing)}");
var read = EffectOf(first);
Console.WriteLine($"Get: {resolver.Get(ref read)}");
Print("Get", read);

resolver.OnSwitchProfile(second, first);
resolver.OnSwitchProfile(first, second);

var copy = NewProfile();
resolver.OnDuplicateProfile(first, copy);
var copied = EffectOf(copy);
resolver.Get(ref copied);
Print("OnDuplicateProfile", copied);

// The effects passed to Add name no profile, so this Current is the profile the tests expect Add
// to store under.
host.Profiles.Current = second;
Console.WriteLine($"Add: {resolver.Add(new LightingEffects { Device = hue })}");

// Writes to root/AppSettings/ActiveLightPac.xml, the file the next call reads back.
host.Storage.Write(host.Utility.GetAppSettings(), host.Utility.GetActiveLightPacFileName(), breathing);
Print("GetActiveLightPac", resolver.GetActiveLightPac());
