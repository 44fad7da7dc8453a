/*
 * Names the client's hearing aid experience; zero means unset.
 */
namespace Common.Interfaces.Targets
{
    public enum HearingAidExperience
    {
        Undefined = 0,
        Experienced = 1,
        NewUser = 2,
    }
}
