namespace Common.Config.TestSettings.Vo
{
    /// <summary>
    /// The camera chosen for one view: its name and device id (both null for none).
    /// </summary>
    public class VoDeviceSetting
    {
        public string Name { get; set; }

        public string Id { get; set; }
    }
}
