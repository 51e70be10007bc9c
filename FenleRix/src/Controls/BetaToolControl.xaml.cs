/*
 * Bundles a BetaRegistrationCore.Beta instance with an email address, set together through the
 * internal constructor, so both travel as one argument object.
 */
using System.Windows;
using System.Windows.Controls;
using FenleRix.Util;
using FenleRix.Models.Common.Options;
using BetaRegistrationCore;

namespace FenleRix.Controls
{
	public class WorkerArgs
	{
		internal global::BetaRegistrationCore.Beta Beta { get; set; }
		internal string Email { get; set; }

		internal WorkerArgs(global::BetaRegistrationCore.Beta beta, string email)
		{
			Beta = beta;
			Email = email;
		}
	}
}
