/*
 * Lists what onboarding reports to listeners: nothing, a way of closing, or a navigation request.
 */
namespace FenleRix.Controls
{
    public enum OnboardingCommandEnum
    {
        None,
        Close,
        Done,
        Navigate,
        Back
    }
}
