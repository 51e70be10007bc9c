// Stand-in for the hosted beta-testing service's tester records (BetaRegistrationCore
// .TesterRoot, Tester, TesterProfile, APITesterResponse), which no registry serves here.
namespace BetaRegistrationCore
{
    /// <summary>
    /// The tester a request is about.
    /// </summary>
    public class TesterRoot
    {
        public TesterRoot(APITesterResponse response)
        {
            tester = new Tester
            {
                email = response.email,
                status = response.status,
                profile = new TesterProfile { first_name = response.profile?.first_name },
            };
        }

        public TesterRoot(string email, string name, int computers, string devices)
        {
            tester = new Tester
            {
                email = email,
                profile = new TesterProfile { first_name = name },
                computers = computers,
                devices = devices,
            };
        }

        public Tester tester { get; set; }
    }

    /// <summary>
    /// A tester as the service keeps it.
    /// </summary>
    public class Tester
    {
        public string email { get; set; }

        /// <summary>
        /// "applied" once the application is in, "active" once an invite code activated it.
        /// </summary>
        public string status { get; set; }

        public TesterProfile profile { get; set; }

        /// <summary>
        /// How many computers the tester uses.
        /// </summary>
        public int computers { get; set; }

        /// <summary>
        /// The tester's devices, as a comma-separated list of ids.
        /// </summary>
        public string devices { get; set; }

        /// <summary>
        /// The invite code that activated the tester.
        /// </summary>
        public string invite_code { get; set; }
    }

    public class TesterProfile
    {
        public string first_name { get; set; }
    }

    /// <summary>
    /// The service's answer about a tester.
    /// </summary>
    public class APITesterResponse
    {
        public string email { get; set; }

        public string status { get; set; }

        public TesterProfile profile { get; set; }
    }
}
