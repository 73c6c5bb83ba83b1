/*
 * Message bodies for system settings: the clock with its display formats, volume and tone
 * switches, and the UI language.
 */
namespace IXVOTRA.NngComm.BusinessModel.SysData
{
    public class NngSystemInfo
    {
        /// <summary>
        /// Both parts are null unless the sender sets them.
        /// </summary>
        public NngDateTimeInfo DateTimeInfo { get; set; }
        public NngVolumeInfo VolumeInfo { get; set; }
    }

    public class NngDateTimeInfo
    {
        public DateTime DateTimeNow { get; set; }
        /// <summary>
        /// These have the same names as PersonalizationConfig's format strings.
        /// </summary>
        public string DateFormat { get; set; }
        public string TimeFormat { get; set; }
    }

    public class NngVolumeInfo
    {
        public int Volume { get; set; }
        public bool TouchToneEnable { get; set; }
        public bool PromptToneEnable { get; set; }
        public bool OverrangeToneEnable { get; set; }
        public bool PressureSwitchToneEnable { get; set; }
    }

    public class NngLanguage
    {
        public string Language { get; set; }
    }
}
