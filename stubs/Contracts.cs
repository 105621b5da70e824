// Stand-in for the device lighting host's contract assemblies, which are not to be had:
// the types and members that the Philips Hue lighting data resolver uses, and no more.
using System;
using System.Collections.Generic;
using Contract.Common;
using Contract.LightingEffectsLib;

namespace Contract.Common
{
    public class Device
    {
        public int? Product_ID { get; set; }
        public string Tag { get; set; } = "";
    }

    public class Feature
    {
        public int Id { get; set; }
        public string Tag { get; set; } = "";
    }

    /// <summary>What the host stores per device and feature: a profile or a feature's data.</summary>
    public abstract class FeatureItem
    {
        public Device Device { get; set; }
        public Feature Feature { get; set; }
    }

    public class Profile : FeatureItem
    {
        public Guid? ProfileId { get; set; }

        public override bool Equals(object obj) => obj is Profile other && ProfileId == other.ProfileId;

        public override int GetHashCode() => ProfileId.GetHashCode();
    }
}

namespace Contract.LightingEffectsLib
{
    public class LightingEffects : FeatureItem
    {
        public static readonly int _id = 4;

        public LightingEffects()
        {
            Feature = new Feature { Id = _id };
        }

        public List<Device> Devices { get; set; } = new List<Device>();
        public List<Profile> Profiles { get; set; } = new List<Profile>();
        public string Mode { get; set; }
        public string Effect { get; set; }

        public override bool Equals(object obj) => obj is LightingEffects other && Mode == other.Mode && Effect == other.Effect;

        public override int GetHashCode() => HashCode.Combine(Mode, Effect);
    }
}

namespace Common.LightingLib
{
    public interface IDataLightingResolver
    {
        int Id { get; }
        IList<LightingEffects> LightPacks { get; }
        bool RenameLightPac(Guid id, string name);
        bool SaveLightPac(LightingEffects item);
        bool DeleteLightPac(Guid id);
        bool DeleteAllLightPacs();
        void OnSwitchProfile(Profile newProfile, Profile oldProfile);
        void OnDuplicateProfile(Profile oldProfile, Profile newProfile);
        void OnAddProfile(Profile profile, Profile prevProfile);
        bool Get(ref LightingEffects lightPac);
        bool Set(LightingEffects lightPac);
        bool Add(LightingEffects lightPac);
        LightingEffects GetActiveLightPac();
    }
}

namespace Common.Configurator
{
    public interface IFeatureManager
    {
        bool HasFeature(Device device, int id);
    }

    public interface IDeviceFeatureResolver<T>
    {
        void Set(T item);
    }
}

namespace Common.GlobalAppSettingsLib
{
    public class GlobalSettings
    {
        public bool IsChromaStudioEnabled { get; set; }
    }

    public interface IGlobalAppSettings
    {
        GlobalSettings GlobalSetting { get; }
    }
}

namespace Common.Internal
{
    public interface ITextLogger
    {
        void Error(string message);
    }

    public interface IApplicationNotication
    {
        void Notify(string message);
    }

    public interface IUtility
    {
        string GetFeatureStoragePath(FeatureItem item, string profileId);
        string GetDefaultFilePath(FeatureItem item);
        string GetAppSettings();
        string GetActiveLightPacFileName();
    }
}

namespace Common.Storage
{
    public interface IServerWriter
    {
        bool Read<T>(string path, string name, ref T item);
        bool Write<T>(string path, string name, T item);
    }
}

namespace Common.Storage.Basic
{
    public interface ILocalWriter
    {
        bool Read<T>(string file, ref T item);
    }
}

namespace Common.PhilipsHue
{
    public interface IPhilipsHueManager
    {
        string GetActiveGroup();
    }
}

namespace Common.ProfileLib
{
    public interface IDataProfileResolver
    {
        int Id { get; }
        bool Get(ref Profile profile);
    }
}
