using System;
using System.IO;
using System.Linq;
using Common.LightingLib;
using Contract.Common;
using Contract.LightingEffectsLib;
using DeviceLightingHost;
using Resolver.Storage.LightingPhilipsHue;
using Xunit;

public class LightingPhilipsHueDataResolverTests : IDisposable
{
    /// <summary>
    /// xUnit builds one instance of the class per test and calls Dispose after it, so no test sees
    /// another's files.
    /// </summary>
    private readonly string _root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    private readonly Device _hue = new Device { Product_ID = 769 };
    private readonly Host _host;
    private readonly IDataLightingResolver _resolver;

    public LightingPhilipsHueDataResolverTests()
    {
        _host = new Host(_root, new LightingPhilipsHueDataResolverPackage());
        _host.Hue.ActiveGroup = "Living room";
        // Registers the pair (769, 4) that FeatureManager.HasFeature looks up; the device with
        // product id 1 in the add-profile test is never registered.
        _host.Features.Register(_hue, LightingEffects._id);
        _resolver = _host.Resolver;
    }

    public void Dispose()
    {
        if (Directory.Exists(_root))
            Directory.Delete(_root, true);
    }

    private Profile NewProfile(string tag = "") => new Profile { ProfileId = Guid.NewGuid(), Device = _hue, Feature = new Feature { Tag = tag } };

    private LightingEffects EffectOf(Profile profile, string effect = null)
    {
        var effects = new LightingEffects { Device = profile.Device, Mode = "basic", Effect = effect };
        effects.Devices.Add(profile.Device);
        effects.Profiles.Add(profile);
        return effects;
    }

    /// <summary>
    /// Null means Get returned false, as when nothing is stored for the profile or no Hue group is
    /// active.
    /// </summary>
    private string Stored(Profile profile)
    {
        var effects = EffectOf(profile);
        return _resolver.Get(ref effects) ? effects.Effect : null;
    }

    private Profile Stored(Profile profile, string effect)
    {
        Assert.True(_resolver.Set(EffectOf(profile, effect)));
        return profile;
    }

    [Fact]
    public void PackageRegistersTheHueResolverOnceForTheContainersLife()
    {
        var resolvers = _host.Container.GetAllInstances<IDataLightingResolver>().ToList();

        // _host.Resolver resolves the collection again, so Assert.Same holds only if the one
        // registered resolver is a single instance for the container.
        Assert.IsType<LightingPhilipsHueDataResolver>(Assert.Single(resolvers));
        Assert.Same(resolvers[0], _host.Resolver);
    }

    [Fact]
    public void AddProfileStoresAndAppliesDefaultsOnlyForDevicesWithLighting()
    {
        var other = new Profile { ProfileId = Guid.NewGuid(), Device = new Device { Product_ID = 1 } };
        _resolver.OnAddProfile(other, null);
        Assert.Null(Stored(other));
        Assert.Null(_host.Lights.Applied);

        var profile = NewProfile();
        _resolver.OnAddProfile(profile, null);
        Assert.Equal("spectrum", Stored(profile));
        Assert.Equal("spectrum", _host.Lights.Applied.Effect);

        // With root R this gives R/Devices/769/Defaults/4; the write splits it into folder
        // R/Devices/769/Defaults and name 4, and XmlStorage adds ".xml".
        var defaults = _host.Utility.GetDefaultFilePath(new LightingEffects { Device = _hue });
        _host.Storage.Write(Path.GetDirectoryName(defaults), Path.GetFileName(defaults), EffectOf(profile, "candle"));
        var withDefaults = NewProfile();
        _resolver.OnAddProfile(withDefaults, profile);
        Assert.Equal("candle", Stored(withDefaults));
        // Profile equality is by ProfileId, so the applied effects must name the new profile
        // although the defaults file named the earlier one.
        Assert.Equal(withDefaults, _host.Lights.Applied.Profiles.Last());
    }

    [Fact]
    public void SwitchProfileAppliesTheNewEffectOnlyWhenItDiffers()
    {
        Profile spectrum = NewProfile(), alsoSpectrum = NewProfile(), wave = Stored(NewProfile(), "wave");
        _resolver.OnAddProfile(spectrum, null);
        _resolver.OnAddProfile(alsoSpectrum, null);
        var applied = _host.Lights.Applied;

        // Both profiles hold spectrum and LightingEffects.Equals compares only Mode and Effect, so
        // no new effects reach the lights and Applied keeps its reference.
        _resolver.OnSwitchProfile(spectrum, alsoSpectrum);
        Assert.Same(applied, _host.Lights.Applied);

        // While this setting is on, even a differing effect is not applied.
        _host.Settings.GlobalSetting.IsChromaStudioEnabled = true;
        _resolver.OnSwitchProfile(wave, spectrum);
        Assert.Same(applied, _host.Lights.Applied);

        _host.Settings.GlobalSetting.IsChromaStudioEnabled = false;
        _resolver.OnSwitchProfile(wave, spectrum);
        Assert.Equal("wave", _host.Lights.Applied.Effect);
    }

    [Fact]
    public void SwitchProfileAddsDefaultsToANewOrResetProfile()
    {
        Profile old = Stored(NewProfile(), "wave"), fresh = NewProfile();
        _resolver.OnSwitchProfile(fresh, old);
        Assert.Equal("spectrum", Stored(fresh));

        Profile reset = Stored(NewProfile("reset"), "wave");
        // Switching a profile tagged reset to itself is expected to overwrite its stored wave with
        // the defaults.
        _resolver.OnSwitchProfile(reset, reset);
        Assert.Equal("spectrum", Stored(reset));
    }

    [Fact]
    public void DuplicateProfileCopiesTheEffectToTheNewProfileOnly()
    {
        Profile old = Stored(NewProfile(), "wave"), copy = NewProfile();

        _resolver.OnDuplicateProfile(old, copy);

        var effects = EffectOf(copy);
        Assert.True(_resolver.Get(ref effects));
        Assert.Equal("wave", effects.Effect);
        Assert.Equal(copy, Assert.Single(effects.Profiles));
        Assert.Equal("wave", Stored(old));
    }

    [Fact]
    public void SetThenGetBringsTheEffectBackAndNeedsAnActiveGroup()
    {
        var profile = Stored(NewProfile(), "wave");
        Assert.Equal("wave", Stored(profile));
        Assert.Equal("alexareport", Assert.Single(_host.Messages.Notified));
        Assert.False(_resolver.Set(null));

        // Without an active group both Set and Get fail, and Set sends no further notification.
        _host.Hue.ActiveGroup = null;
        var effects = EffectOf(profile, "candle");
        Assert.False(_resolver.Set(effects));
        Assert.False(_resolver.Get(ref effects));
        Assert.Single(_host.Messages.Notified);
    }

    [Fact]
    public void AddStoresUnderTheGivenProfileElseTheHostsCurrentOne()
    {
        _host.Profiles.Current = NewProfile();
        Assert.True(_resolver.Add(new LightingEffects { Device = _hue }));
        Assert.Equal("spectrum", Stored(_host.Profiles.Current));

        var given = NewProfile();
        // Add stores the defaults, spectrum, and not the wave it was given.
        Assert.True(_resolver.Add(EffectOf(given, "wave")));
        Assert.Equal("spectrum", Stored(given));
    }

    [Fact]
    public void GetActiveLightPacReturnsWhatTheHostStoredAsActive()
    {
        // Before any active file exists, the resolver returns null and logs one error.
        Assert.Null(_resolver.GetActiveLightPac());
        Assert.Single(_host.Messages.Errors);

        _host.Storage.Write(_host.Utility.GetAppSettings(), _host.Utility.GetActiveLightPacFileName(), EffectOf(NewProfile(), "wave"));
        Assert.Equal("wave", _resolver.GetActiveLightPac().Effect);
    }
}
