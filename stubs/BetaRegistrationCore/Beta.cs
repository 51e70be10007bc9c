// Stand-in for the hosted beta-testing service's client (BetaRegistrationCore.Beta), which no
// registry serves here: a small working replacement without network. Each beta keeps its
// testers, the invite codes it accepts and the survey answers it got in the local JSON file
// beta_<id>.json in DataFolder (the environment variable BETA_SERVICE_FOLDER sets its start
// value). Invite codes are only those listed in that file. Results are the service's codes:
// 0 success, 1 the service cannot be reached (the file cannot be read or written), 2 no such
// tester, 2301 error, 2302 e-mail required, 2303 name required, 2310 tester exists, 2313
// invitation code invalid.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace BetaRegistrationCore
{
    /// <summary>
    /// The beta-testing service of one beta.
    /// </summary>
    public class Beta
    {
        private const uint Success = 0;
        private const uint NetworkError = 1;
        private const uint Empty = 2;
        private const uint GeneralError = 2301;
        private const uint EmailRequired = 2302;
        private const uint NameRequired = 2303;
        private const uint TesterExists = 2310;
        private const uint InviteCodeInvalid = 2313;

        private static readonly object _lock = new object();

        private readonly int _betaId;
        private string _validatedCode;
        private string _validatedEmail;

        public Beta(int betaId)
        {
            _betaId = betaId;
        }

        /// <summary>
        /// Folder of the betas' files.
        /// </summary>
        public static string DataFolder { get; set; } =
            Environment.GetEnvironmentVariable("BETA_SERVICE_FOLDER")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BetaRegistrationCore");

        /// <summary>
        /// The tester that ApplyTester and ActivateTester act on.
        /// </summary>
        public TesterRoot TesterRoot { get; set; }

        private string DataFile => Path.Combine(DataFolder, string.Format("beta_{0}.json", _betaId));

        /// <summary>
        /// Looks the tester up by e-mail (in any case): 0 with the tester, 2 when there is none.
        /// </summary>
        public Tuple<uint, APITesterResponse> GetTester(string email)
        {
            lock (_lock)
            {
                BetaData data;
                if (!TryLoad(out data))
                {
                    return Tuple.Create(NetworkError, (APITesterResponse)null);
                }
                Tester tester = data.Find(email);
                if (tester == null)
                {
                    return Tuple.Create(Empty, (APITesterResponse)null);
                }
                return Tuple.Create(Success, new APITesterResponse { email = tester.email, status = tester.status, profile = tester.profile });
            }
        }

        /// <summary>
        /// True when the code is one of the beta's invite codes and the e-mail is a tester's;
        /// ActivateTester then activates that tester with it.
        /// </summary>
        public bool ValidateInviteCode(string code, string email)
        {
            lock (_lock)
            {
                _validatedCode = null;
                _validatedEmail = null;
                BetaData data;
                if (string.IsNullOrWhiteSpace(code) || !TryLoad(out data) || data.Find(email) == null)
                {
                    return false;
                }
                string inviteCode = data.invite_codes.FirstOrDefault(c => string.Equals(c, code.Trim(), StringComparison.OrdinalIgnoreCase));
                if (inviteCode == null)
                {
                    return false;
                }
                _validatedCode = inviteCode;
                _validatedEmail = email;
                return true;
            }
        }

        /// <summary>
        /// Activates TesterRoot's tester with the invite code validated for it.
        /// </summary>
        public uint ActivateTester()
        {
            lock (_lock)
            {
                if (TesterRoot == null || TesterRoot.tester == null)
                {
                    return GeneralError;
                }
                if (_validatedCode == null || !string.Equals(_validatedEmail, TesterRoot.tester.email, StringComparison.OrdinalIgnoreCase))
                {
                    return InviteCodeInvalid;
                }
                BetaData data;
                if (!TryLoad(out data))
                {
                    return NetworkError;
                }
                Tester tester = data.Find(TesterRoot.tester.email);
                if (tester == null)
                {
                    return GeneralError;
                }
                tester.status = "active";
                tester.invite_code = _validatedCode;
                return TrySave(data) ? Success : NetworkError;
            }
        }

        /// <summary>
        /// Adds TesterRoot's tester to the beta as an applicant.
        /// </summary>
        public uint ApplyTester()
        {
            lock (_lock)
            {
                if (TesterRoot == null || TesterRoot.tester == null)
                {
                    return GeneralError;
                }
                Tester tester = TesterRoot.tester;
                if (string.IsNullOrWhiteSpace(tester.email))
                {
                    return EmailRequired;
                }
                if (tester.profile == null || string.IsNullOrWhiteSpace(tester.profile.first_name))
                {
                    return NameRequired;
                }
                BetaData data;
                if (!TryLoad(out data))
                {
                    return NetworkError;
                }
                if (data.Find(tester.email) != null)
                {
                    return TesterExists;
                }
                data.testers.Add(new Tester
                {
                    email = tester.email,
                    status = "applied",
                    profile = new TesterProfile { first_name = tester.profile.first_name },
                    computers = tester.computers,
                    devices = tester.devices,
                });
                return TrySave(data) ? Success : NetworkError;
            }
        }

        /// <summary>
        /// Keeps the tester's answers to the survey.
        /// </summary>
        public uint SubmitResponses(string email, Survey survey)
        {
            lock (_lock)
            {
                if (string.IsNullOrWhiteSpace(email))
                {
                    return EmailRequired;
                }
                BetaData data;
                if (!TryLoad(out data))
                {
                    return NetworkError;
                }
                Tester tester = data.Find(email);
                if (tester == null)
                {
                    return GeneralError;
                }
                data.responses.Add(new SurveyResponse
                {
                    email = tester.email,
                    survey = survey.name,
                    answers = survey.Questions.ToDictionary(q => q.id.ToString(), q => q.answer),
                    submitted = DateTime.UtcNow,
                });
                return TrySave(data) ? Success : NetworkError;
            }
        }

        /// <summary>
        /// Reads the beta's file; a beta without a file has no testers and no invite codes.
        /// </summary>
        private bool TryLoad(out BetaData data)
        {
            data = null;
            try
            {
                data = File.Exists(DataFile)
                    ? JsonConvert.DeserializeObject<BetaData>(File.ReadAllText(DataFile)) ?? new BetaData()
                    : new BetaData();
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is JsonException)
            {
                return false;
            }
        }

        private bool TrySave(BetaData data)
        {
            try
            {
                Directory.CreateDirectory(DataFolder);
                File.WriteAllText(DataFile, JsonConvert.SerializeObject(data, Formatting.Indented));
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// Contents of a beta's file.
        /// </summary>
        private class BetaData
        {
            public List<string> invite_codes { get; set; } = new List<string>();

            public List<Tester> testers { get; set; } = new List<Tester>();

            public List<SurveyResponse> responses { get; set; } = new List<SurveyResponse>();

            public Tester Find(string email)
            {
                return testers.FirstOrDefault(t => string.Equals(t.email, email, StringComparison.OrdinalIgnoreCase));
            }
        }

        private class SurveyResponse
        {
            public string email { get; set; }

            public string survey { get; set; }

            /// <summary>
            /// Answers by question number.
            /// </summary>
            public Dictionary<string, string> answers { get; set; }

            public DateTime submitted { get; set; }
        }
    }
}
