/*
 * Names onboarding commands; None (0) stands for no command.
 */
namespace FenleRix.Controls.Onboarding
{
    public enum OnboardingCommandEnum
    {
        None = 0,
        Close = 1,
        Done = 2,
        Navigate = 3,
        Back = 4,
        Proceed = 5,
        Settings = 6,
    }
}
