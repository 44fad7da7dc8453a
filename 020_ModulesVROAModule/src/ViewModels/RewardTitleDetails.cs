namespace Modules.VROAModule.ViewModels
{
    /// <summary>
    /// View model properties for selected rewardd deatils for video name and path
    /// </summary>
    public class RewardTitleDetails
    {
        /// <summary>
        /// Full file location of the reward video; no existence check here.
        /// </summary>
        public string RewardVideoPath { get; set; }

        /// <summary>
        /// Display name, set independently of the path.
        /// </summary>
        public string RewardVideoName { get; set; }
    }
}
