namespace Com.DeskMetrics {
	using System;
	using System.Net.NetworkInformation;
	using Newtonsoft.Json;
	using Microsoft.Win32;

	/// <summary>
	/// Datastructure used to contain the information about a specific click.
	/// </summary>
     public class ClickData {

		/// <summary>
		/// Key to use when referring to the clickID of this click.
		/// </summary>
		public string ClickId { get; set; }
		
		/// <summary>
		/// Key to use when referring to the tracking link key of the link
		/// that was visited in conjunction with this click.
		/// </summary>
		public string TrackingLinkKey { get; set; }

	}


    /// <summary>
	/// The general exception class that DeskMetrics uses
	/// </summary>
	public class DeskMetricsException : Exception {
		/// <param name="message">The exception message</param>
		public DeskMetricsException(string message) : base(message) {
		}
	}
}
