/*
 * Maps numeric response codes from a beta registration service to user-facing error text, and
 * gives names to a few of those codes. The enum values 1, 2301, 2310 and 2316 are also dictionary
 * keys, so casting one of them to uint finds its message.
 */
using System.Collections.Generic;

namespace FenleRix.Controls.BetaRegistrationCoreMessages
{
    public static class Messages
    {
        /// <summary>
        /// Indexing with a code that has no entry here, such as Success (0) or Empty (2), throws
        /// KeyNotFoundException, while TryGetValue returns false instead.
        /// </summary>
        public static Dictionary<uint, string> Prefinery_Error_Messages = new Dictionary<uint, string>()
        {
            { 1, "Network Error." },
            { 2301, "Error." },
            { 2302, "Email is required." },
            { 2303, "Name is required." },
            { 2304, "Employer is required." },
            { 2305, "Job title is required." },
            { 2306, "Address is required." },
            { 2307, "Phone number is invalid." },
            { 2308, "Answer is required. Typically returned when a required Text, Multiple Choice or Scale question is unanswered" },
            { 2309, "Must agree. The Agreerment question must be answered with a \"1\" (Agree)" },
            { 2310, "Tester exists." },
            { 2311, "Unable to delete tester." },
            { 2312, "Invitation code is invalid or expired." },
            { 2313, "Invitation code is invalid." },
            { 2315, "Question not found." },
            { 2316, "This beta is no longer accepting new applications." },
            { 2317, "You have exceeded your plan limits and this tester is hidden." }
        };

        /// <summary>
        /// The uint base type matches the dictionary key type, so a value converts with a plain
        /// cast.
        /// </summary>
        public enum Garlanix_Response_Messages : uint
        {
            Success = 0,
            Network_Error = 1,
            Empty = 2,
            General_Error = 2301,
            Tester_Exists = 2310,
            Beta_Closed = 2316,
        }
    }
}
