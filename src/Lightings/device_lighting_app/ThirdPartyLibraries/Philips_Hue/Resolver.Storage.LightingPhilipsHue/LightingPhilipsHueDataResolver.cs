/*
 * Stores Philips Hue lighting effects per profile and per active Hue group, and applies them to
 * the device on profile events. Each read or write goes to a folder built from the profile's
 * feature storage path plus the group name the Hue manager reports as active, with the effect's
 * feature id as the file name. When there is no active group, most methods do nothing or return
 * false. Profile handlers seed defaults from an XML file, or fall back to basic spectrum, and push
 * effects to the device through the feature resolver unless Chroma Studio is enabled. Get, Set and
 * Add take a LightingEffects whose first profile picks the folder.
 */
namespace Resolver.Storage.LightingPhilipsHue
{
    using Common.Configurator;
    using Common.GlobalAppSettingsLib;
    using Common.Internal;
    using Common.LightingLib;
    using Common.Storage;
    using Common.Storage.Basic;
    using Contract.Common;
    using Contract.LightingEffectsLib;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using Common.PhilipsHue;
    using Common.ProfileLib;

    public class LightingPhilipsHueDataResolver : IDataLightingResolver
    {
        public IList<LightingEffects> LightPacks
        {
            get
            {
                return this._lightPacs;
            }
        }

        public int Id { get; set; }

        private static readonly string _EXTENSION = ".xml";
        private readonly ITextLogger _logger = null;
        /// <summary>
        /// Holds the per-profile, per-group effect files that the profile handlers and Get, Set and
        /// Add read and write.
        /// </summary>
        private IServerWriter _serverStorage = null;
        /// <summary>
        /// Used only to read the default effect XML files that exist on disk, in OnAddProfile and
        /// Add.
        /// </summary>
        private ILocalWriter _reader = null;
        private IFeatureManager _featureManager = null;
        /// <summary>
        /// Applies an effect to the live device; it is called only when Chroma Studio is off.
        /// </summary>
        private readonly IDeviceFeatureResolver<LightingEffects> _effects = null;
        private IList<LightingEffects> _lightPacs = new List<LightingEffects>();
        private IUtility _util = null;
        private readonly IGlobalAppSettings _appSettings = null;
        /// <summary>
        /// Supplies the active Hue group name that forms the last folder of each storage path.
        /// </summary>
        private readonly IPhilipsHueManager _manager = null;
        private readonly IDataProfileResolver _profile = null;
        private static object _lock = new object();
        private readonly IApplicationNotication _notification = null;

        public LightingPhilipsHueDataResolver(ITextLogger logger, IServerWriter writer, ILocalWriter reader,
            IDeviceFeatureResolver<LightingEffects> effects, IFeatureManager featureManager, IUtility util, IGlobalAppSettings appSettings, IPhilipsHueManager manager, IEnumerable<IDataProfileResolver> profiles,IApplicationNotication notification)
        {
            _logger = logger;
            _serverStorage = writer;
            _reader = reader;
            _effects = effects;
            _featureManager = featureManager;
            _util = util;
            _appSettings = appSettings;
            _manager = manager;
            // Keeps the profile resolver whose Id is 0, or null if none was registered; Add uses
            // it to find a profile when the effect lists none.
            _profile = profiles.FirstOrDefault(resolver => resolver.Id == 0);
            _notification = notification;
            Id = 769;
        }

        public bool RenameLightPac(Guid id, string name)
        {
            return true;
        }

        public bool SaveLightPac(LightingEffects item)
        {
            return true;
        }

        public bool DeleteLightPac(Guid id)
        {
            return true;
        }

        public bool DeleteAllLightPacs()
        {
            return true;
        }

        public void OnSwitchProfile(Profile newProfile, Profile oldProfile)
        {
            // A profile whose feature or device is tagged "reset" gets its defaults rewritten as
            // if it were newly added, skipping the equality and stored-effect checks below.
            if (newProfile != null && newProfile.Feature != null && newProfile.Device != null)
            {
                if (newProfile.Feature.Tag.Equals("reset") || newProfile.Device.Tag.Equals("reset"))
                {
                    this.OnAddProfile(newProfile, null);
                    return;
                }
            }

            // Switching to an equal profile changes nothing.
            if (oldProfile.Equals(newProfile))
                return;

            if (!_featureManager.HasFeature(newProfile.Device, LightingEffects._id)) return;

            try
            {
                string activeGroup = _manager?.GetActiveGroup();

                if (_serverStorage != null && !string.IsNullOrEmpty(activeGroup))
                {
                    LightingEffects newEffects = new LightingEffects();

                    // read tells whether the new profile already has stored effects for this
                    // group; if the old profile's read fails, its effects stay as freshly
                    // constructed.
                    bool read = _serverStorage.Read(Path.Combine(_util.GetFeatureStoragePath(newProfile, newProfile.ProfileId.ToString()),
                        activeGroup), newEffects.Feature.Id.ToString(), ref newEffects);

                    LightingEffects oldEffects = new LightingEffects();
                    _serverStorage.Read(Path.Combine(_util.GetFeatureStoragePath(oldProfile, oldProfile.ProfileId.ToString()),
                        activeGroup), oldEffects.Feature.Id.ToString(), ref oldEffects);

                    if (read)
                    {
                        // New effects go to the device only when they differ from the old
                        // profile's, so switching between profiles with equal effects leaves the
                        // device alone.
                        if (oldEffects != null && !oldEffects.Equals(newEffects))
                        {
                            if (!_appSettings.GlobalSetting.IsChromaStudioEnabled)
                            {
                                this._effects.Set(newEffects);
                            }
                        }
                    }
                    else
                    {
                        // The new profile has no stored effects in this group, so defaults are
                        // written for it and applied.
                        OnAddProfile(newProfile, null);
                    }

                }
            }
            catch (Exception ex)
            {
                _logger.Error($"{MethodBase.GetCurrentMethod().Name}: {ex}");
            }
        }

        /// <summary>
        /// Copies the source profile's stored effects for the active group to the new profile. The
        /// effect's profile list is replaced with just the new profile, so the copy refers only to
        /// its owner. If the source read fails, nothing is written.
        /// </summary>
        public void OnDuplicateProfile(Profile oldProfile, Profile newProfile)
        {
            if (!_featureManager.HasFeature(newProfile.Device, LightingEffects._id))
                return;

            try
            {
                string activeGroup = _manager?.GetActiveGroup();

                if (_serverStorage != null && !string.IsNullOrEmpty(activeGroup))
                {
                    LightingEffects effects = new LightingEffects();

                    bool read = _serverStorage.Read(Path.Combine(_util.GetFeatureStoragePath(oldProfile, oldProfile.ProfileId.ToString()),
                        activeGroup), effects.Feature.Id.ToString(), ref effects);

                    if (read)
                    {
                        effects.Profiles.Clear();
                        effects.Profiles.Add(newProfile);

                        read = _serverStorage.Write(Path.Combine(_util.GetFeatureStoragePath(newProfile, newProfile.ProfileId.ToString()),
                            activeGroup), effects.Feature.Id.ToString(), effects);

                        if (!read)
                        {
                            this._logger.Error($"{MethodBase.GetCurrentMethod().Name}: Error while duplicating lighting effect on duplicate profile");
                        }

                    }
                }
                else
                {
                    OnAddProfile(newProfile, null);
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"{MethodBase.GetCurrentMethod().Name}: {ex}");
            }
        }

        /// <summary>
        /// Builds default effects for the profile's device, applies them to the device unless
        /// Chroma Studio is enabled, and saves them under the profile for the active group.
        /// </summary>
        public void OnAddProfile(Profile profile, Profile prevProfile)
        {
            if (!_featureManager.HasFeature(profile.Device, LightingEffects._id))
                return;

            var defaultEffects = new LightingEffects() {Device = profile.Device};
            bool read = false;

            try
            {
              string activeGroup = _manager?.GetActiveGroup();

                if (!string.IsNullOrEmpty(profile.Device.Product_ID.ToString()) && _serverStorage != null && !string.IsNullOrEmpty(activeGroup))
                {
                    // The default file path is derived from the effect whose Device was set just
                    // above, with the .xml extension appended.
                    var defPath = _util.GetDefaultFilePath(defaultEffects) + _EXTENSION;

                    if (File.Exists(defPath))
                        read = _reader.Read(defPath, ref defaultEffects);

                    // Missing or unreadable defaults fall back to basic mode with the spectrum
                    // effect.
                    if (!read)
                    {
                        defaultEffects.Mode = "basic";
                        defaultEffects.Effect = "spectrum";
                    }

                    defaultEffects.Profiles.Add(profile);
                    defaultEffects.Devices.Add(profile.Device);

                    LightingEffects prevProfileEffect = new LightingEffects();

                    if (prevProfile != null)
                    {
                        _serverStorage.Read(Path.Combine(_util.GetFeatureStoragePath(prevProfile, prevProfile.ProfileId.ToString()),
                            activeGroup), prevProfileEffect.Feature.Id.ToString(), ref prevProfileEffect);
                    }

                    // The device is updated before the write, so a failed write is only logged and
                    // the device keeps showing the defaults.
                    if (!_appSettings.GlobalSetting.IsChromaStudioEnabled)
                    {
                        this._effects.Set(defaultEffects);
                    }

                    bool write = _serverStorage.Write(Path.Combine(_util.GetFeatureStoragePath(profile, profile.ProfileId.ToString()),
                        activeGroup), defaultEffects.Feature.Id.ToString(), defaultEffects);

                    if (!write)
                    {
                        this._logger.Error($"{MethodBase.GetCurrentMethod().Name}: Error while writing default effect on creating new profile");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"{MethodBase.GetCurrentMethod().Name}: {ex}");
            }
        }

        /// <summary>
        /// Fills lightPac in place from storage, using its first profile and the active group;
        /// advanced packs return true untouched. An empty profile list throws inside the try and
        /// yields false.
        /// </summary>
        public bool Get(ref LightingEffects lightPac)
        {
            try
            {
                if (lightPac.Mode == "advanced")
                {
                    return true;
                }

                string activeGroup = _manager?.GetActiveGroup();

                if (activeGroup == null)
                    return false;

                var profile = lightPac.Profiles[0];

                // Device is filled from the first entry in Devices, or null when that list is
                // empty, before the storage path is built from lightPac.
                lightPac.Device = lightPac.Devices.FirstOrDefault();

                return _serverStorage.Read(
                    Path.Combine(_util.GetFeatureStoragePath(lightPac, profile.ProfileId.ToString()), activeGroup),
                    lightPac.Feature.Id.ToString(),
                    ref lightPac);
            }
            catch (Exception ex)
            {
                _logger.Error($"{MethodBase.GetCurrentMethod().Name}: {ex}");
                return false;
            }
        }

        /// <summary>
        /// Saves lightPac for its first profile in the active group, or through SaveLightPac in
        /// advanced mode, and sends the "alexareport" notification after any successful write.
        /// Returns false on null input, no active group, a missing profile or profile id, or any
        /// exception.
        /// </summary>
        public bool Set(LightingEffects lightPac)
        {
            if (lightPac == null) return false;

            try
            {
                bool write = false;

                if (lightPac.Mode == "advanced")
                {
                    write = SaveLightPac(lightPac);
                }
                else
                {
                    string activeGroup = _manager?.GetActiveGroup();

                    if (activeGroup == null)
                        return false;

                    var profile = lightPac.Profiles[0];

                    if (profile == null || profile.ProfileId == null)
                        return false;

                    write = _serverStorage.Write(
                       Path.Combine(_util.GetFeatureStoragePath(lightPac, profile.ProfileId.ToString()), activeGroup),
                       lightPac.Feature.Id.ToString(), lightPac);
                }

                if(write)
                _notification?.Notify("alexareport");

                return write;
            }
            catch (Exception ex)
            {
                _logger.Error($"{MethodBase.GetCurrentMethod().Name}: {ex}");
                return false;
            }
        }

        /// <summary>
        /// Reads the active light pack from the app settings location rather than from a profile or
        /// group folder; returns null and logs an error when the read fails.
        /// </summary>
        public LightingEffects GetActiveLightPac()
        {
            LightingEffects activeEffect = new LightingEffects();
            bool hasActiveEffect = _serverStorage.Read(_util.GetAppSettings(), _util.GetActiveLightPacFileName(),
                ref activeEffect);

            if (hasActiveEffect)
            {
                return activeEffect;
            }

            _logger.Error($"{MethodBase.GetCurrentMethod().Name}: Error while reading active lightpac");
            return null;
        }

        /// <summary>
        /// Overwrites lightPac with its device's defaults, or basic spectrum, then saves it under a
        /// profile for the active group.
        /// </summary>
        public bool Add(LightingEffects lightPac)
        {
            bool retval = false;

            try
            {
                var activeGroup = _manager?.GetActiveGroup();

                if (activeGroup == null)
                    return false;

                if (lightPac != null && lightPac.Device != null && !string.IsNullOrEmpty(lightPac.Device.Product_ID.ToString()))
                {
                    var defPath = _util.GetDefaultFilePath(lightPac) + _EXTENSION;

                    if (File.Exists(defPath))
                        retval = _reader.Read(defPath, ref lightPac);

                    if (!retval)
                    {
                        lightPac.Mode = "basic";
                        lightPac.Effect = "spectrum";
                    }

                    // The profile comes from lightPac's first entry, or else from the Id 0 profile
                    // resolver filling this new Profile; with neither, the new Profile goes on to
                    // the id check.
                    Profile profile = new Profile();

                    if (lightPac.Profiles.Count > 0)
                    {
                        profile = lightPac.Profiles[0];
                    }
                    else
                    {
                        if (this._profile != null)
                            this._profile.Get(ref profile);
                    }

                    // retval still holds the default-file read result here, so when no profile id
                    // is found the method returns that result instead of a write result.
                    if (profile != null && profile.ProfileId != null)
                        retval = _serverStorage.Write(Path.Combine(_util.GetFeatureStoragePath(profile, profile.ProfileId.ToString()),
                            activeGroup), lightPac.Feature.Id.ToString(), lightPac);
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"{MethodBase.GetCurrentMethod().Name}: {ex}");
            }

            return retval;
        }
    }
}
