/*
 * Stand-in for the one type of the TurboActivate wrapper (shipped by its vendor as source, not on
 * NuGet) that StatusArgs names: the trial status an expiry callback reports. No licence or trial
 * check lives here.
 */
namespace wyDay.TurboActivate
{
    public enum TA_TrialStatus : uint
    {
        TA_CB_EXPIRED = 0,
        TA_CB_EXPIRED_FRAUD = 1
    }
}
