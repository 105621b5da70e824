// Stand-in for the device lighting host program, which is not to be had: its services, keeping their data
// as XML files under one root folder, and its wiring of a SimpleInjector container around a lighting package.
// The Hue bridge and the lights are devices: plain stand-ins that keep what they are given.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Common.Configurator;
using Common.GlobalAppSettingsLib;
using Common.Internal;
using Common.LightingLib;
using Common.PhilipsHue;
using Common.ProfileLib;
using Common.Storage;
using Common.Storage.Basic;
using Contract.Common;
using Contract.LightingEffectsLib;
using SimpleInjector;
using SimpleInjector.Packaging;

namespace DeviceLightingHost
{
    public class XmlStorage : IServerWriter, ILocalWriter
    {
        private static string FileOf(string path, string name) => Path.Combine(path, name + ".xml");

        public bool Read<T>(string path, string name, ref T item) => Read(FileOf(path, name), ref item);

        public bool Read<T>(string file, ref T item)
        {
            if (!File.Exists(file))
                return false;
            using (var stream = File.OpenRead(file))
                item = (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            return true;
        }

        public bool Write<T>(string path, string name, T item)
        {
            Directory.CreateDirectory(path);
            using (var stream = File.Create(FileOf(path, name)))
                new XmlSerializer(typeof(T)).Serialize(stream, item);
            return true;
        }
    }

    public class Utility : IUtility
    {
        private readonly string _root;

        public Utility(string root) => _root = root;

        private string DeviceFolder(FeatureItem item) => Path.Combine(_root, "Devices", item.Device.Product_ID.ToString());

        public string GetFeatureStoragePath(FeatureItem item, string profileId) => Path.Combine(DeviceFolder(item), "Profiles", profileId);

        public string GetDefaultFilePath(FeatureItem item) => Path.Combine(DeviceFolder(item), "Defaults", item.Feature.Id.ToString());

        public string GetAppSettings() => Path.Combine(_root, "AppSettings");

        public string GetActiveLightPacFileName() => "ActiveLightPac";
    }

    public class FeatureManager : IFeatureManager
    {
        private readonly HashSet<(int?, int)> _features = new HashSet<(int?, int)>();

        public void Register(Device device, int id) => _features.Add((device.Product_ID, id));

        public bool HasFeature(Device device, int id) => _features.Contains((device?.Product_ID, id));
    }

    public class PhilipsHueManager : IPhilipsHueManager
    {
        public string ActiveGroup { get; set; }

        public string GetActiveGroup() => ActiveGroup;
    }

    public class Lights : IDeviceFeatureResolver<LightingEffects>
    {
        public LightingEffects Applied { get; private set; }

        public void Set(LightingEffects item)
        {
            Applied = item;
            Console.WriteLine($"lights: {item.Mode}/{item.Effect}");
        }
    }

    public class AppSettings : IGlobalAppSettings
    {
        public GlobalSettings GlobalSetting { get; } = new GlobalSettings();
    }

    public class CurrentProfile : IDataProfileResolver
    {
        public int Id => 0;
        public Profile Current { get; set; }

        public bool Get(ref Profile profile)
        {
            if (Current == null)
                return false;
            profile = Current;
            return true;
        }
    }

    public class Messages : ITextLogger, IApplicationNotication
    {
        public List<string> Errors { get; } = new List<string>();
        public List<string> Notified { get; } = new List<string>();

        public void Error(string message)
        {
            Errors.Add(message);
            Console.Error.WriteLine(message);
        }

        public void Notify(string message)
        {
            Notified.Add(message);
            Console.WriteLine($"notified: {message}");
        }
    }

    /// <summary>The host's container: its services first, then the lighting package's own registrations.</summary>
    public class Host
    {
        public Container Container { get; } = new Container();
        public XmlStorage Storage { get; } = new XmlStorage();
        public Utility Utility { get; }
        public FeatureManager Features { get; } = new FeatureManager();
        public PhilipsHueManager Hue { get; } = new PhilipsHueManager();
        public Lights Lights { get; } = new Lights();
        public AppSettings Settings { get; } = new AppSettings();
        public CurrentProfile Profiles { get; } = new CurrentProfile();
        public Messages Messages { get; } = new Messages();

        public Host(string root, IPackage package)
        {
            Utility = new Utility(root);
            Container.RegisterInstance<ITextLogger>(Messages);
            Container.RegisterInstance<IApplicationNotication>(Messages);
            Container.RegisterInstance<IServerWriter>(Storage);
            Container.RegisterInstance<ILocalWriter>(Storage);
            Container.RegisterInstance<IUtility>(Utility);
            Container.RegisterInstance<IFeatureManager>(Features);
            Container.RegisterInstance<IPhilipsHueManager>(Hue);
            Container.RegisterInstance<IDeviceFeatureResolver<LightingEffects>>(Lights);
            Container.RegisterInstance<IGlobalAppSettings>(Settings);
            Container.Collection.AppendInstance<IDataProfileResolver>(Profiles);
            package.RegisterServices(Container);
        }

        /// <summary>The Philips Hue resolver among the lighting resolvers that the packages registered.</summary>
        public IDataLightingResolver Resolver => Container.GetAllInstances<IDataLightingResolver>().First(resolver => resolver.Id == 769);
    }
}
