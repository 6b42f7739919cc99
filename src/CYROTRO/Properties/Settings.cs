/*
 * The user's settings: block and panel sizes in millimetres, the multipage switch, and the columns
 * and types that the selected-devices table draws. Saved per user by Save().
 */
using System.Configuration;

namespace CYROTRO.Properties
{
    /// <summary>
    /// Each property below follows one pattern. [UserScopedSetting] makes ApplicationSettingsBase
    /// keep the value per user. The getter and setter go through the base indexer with a key that
    /// must equal the property's own name, because the base class registers settings by property
    /// name. A key that matches no property makes the indexer throw
    /// SettingsPropertyNotFoundException.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the single shared instance so its indexer can be used from several
        /// threads. Values set through it stay in memory until Save() writes them to the user's
        /// configuration, and a later load returns the saved values in place of the attribute
        /// defaults.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// The default text is converted to the property's type on first read, so it must parse as
        /// a double. The getter's cast fails if the stored value has any other type. The default
        /// width is 32 mm.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("32")]
        public double BlockWidth
        {
            get { return (double)this["BlockWidth"]; }
            set { this["BlockWidth"] = value; }
        }

        /// <summary>
        /// Defaults to 4 mm, in the same millimetre unit as BlockWidth.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("4")]
        public double SpaceHeight
        {
            get { return (double)this["SpaceHeight"]; }
            set { this["SpaceHeight"] = value; }
        }

        /// <summary>
        /// Off by default. A bool default must be text that the bool converter accepts, such as
        /// "True" or "False"; anything else fails when the value is first read.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool AddFirstLastSpace
        {
            get { return (bool)this["AddFirstLastSpace"]; }
            set { this["AddFirstLastSpace"] = value; }
        }

        /// <summary>
        /// Patch and termination panel widths both default to 8 mm, a quarter of the default 32 mm
        /// block width.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("8")]
        public double PatchPanelWidth
        {
            get { return (double)this["PatchPanelWidth"]; }
            set { this["PatchPanelWidth"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("8")]
        public double TerminationPanelWidth
        {
            get { return (double)this["TerminationPanelWidth"]; }
            set { this["TerminationPanelWidth"] = value; }
        }

        /// <summary>
        /// The multipage switch starts off for a new user and changes only when something sets it
        /// and calls Save().
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool MultipageProject
        {
            get { return (bool)this["MultipageProject"]; }
            set { this["MultipageProject"] = value; }
        }

        /// <summary>
        /// The seven flags from here to _softExport all default to True, so every flag in this
        /// group is set until a user clears one. Each is read and saved on its own, and none
        /// depends on another.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool _exportColumnHeaders
        {
            get { return (bool)this["_exportColumnHeaders"]; }
            set { this["_exportColumnHeaders"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool _rackExport
        {
            get { return (bool)this["_rackExport"]; }
            set { this["_rackExport"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool _deviceExport
        {
            get { return (bool)this["_deviceExport"]; }
            set { this["_deviceExport"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool _patchExport
        {
            get { return (bool)this["_patchExport"]; }
            set { this["_patchExport"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool _termExport
        {
            get { return (bool)this["_termExport"]; }
            set { this["_termExport"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool _hardExport
        {
            get { return (bool)this["_hardExport"]; }
            set { this["_hardExport"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool _softExport
        {
            get { return (bool)this["_softExport"]; }
            set { this["_softExport"] = value; }
        }

        /// <summary>
        /// The eight position settings from here to _quantityPosition default to 0 through 7. This
        /// gives each column its own index in the order type, sysname, model, description,
        /// location, ip, power, quantity. The setters store any int exactly as given, duplicates
        /// and negatives included.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int _typePosition
        {
            get { return (int)this["_typePosition"]; }
            set { this["_typePosition"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public int _sysnamePosition
        {
            get { return (int)this["_sysnamePosition"]; }
            set { this["_sysnamePosition"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("2")]
        public int _modelPosition
        {
            get { return (int)this["_modelPosition"]; }
            set { this["_modelPosition"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("3")]
        public int _descriptionPosition
        {
            get { return (int)this["_descriptionPosition"]; }
            set { this["_descriptionPosition"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("4")]
        public int _locationPosition
        {
            get { return (int)this["_locationPosition"]; }
            set { this["_locationPosition"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("5")]
        public int _ipPosition
        {
            get { return (int)this["_ipPosition"]; }
            set { this["_ipPosition"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("6")]
        public int _powerPosition
        {
            get { return (int)this["_powerPosition"]; }
            set { this["_powerPosition"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("7")]
        public int _quantityPosition
        {
            get { return (int)this["_quantityPosition"]; }
            set { this["_quantityPosition"] = value; }
        }

        /// <summary>
        /// The eight flags from here to _quantity share their name stems with the position
        /// settings, one flag per column. All of them default to True, so every column is included
        /// until a user turns it off.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool _type
        {
            get { return (bool)this["_type"]; }
            set { this["_type"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool _sysname
        {
            get { return (bool)this["_sysname"]; }
            set { this["_sysname"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool _model
        {
            get { return (bool)this["_model"]; }
            set { this["_model"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool _description
        {
            get { return (bool)this["_description"]; }
            set { this["_description"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool _location
        {
            get { return (bool)this["_location"]; }
            set { this["_location"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool _ip
        {
            get { return (bool)this["_ip"]; }
            set { this["_ip"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool _power
        {
            get { return (bool)this["_power"]; }
            set { this["_power"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool _quantity
        {
            get { return (bool)this["_quantity"]; }
            set { this["_quantity"] = value; }
        }
    }
}
