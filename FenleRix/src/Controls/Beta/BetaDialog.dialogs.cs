/*
 * Declares two handler signatures for modal-closing events: one takes ModalClosingEventArgs, the
 * other BetaModalClosingEventArgs, each with the usual sender argument.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.ServiceModel;
using System.ServiceModel.Description;
using FenleRix.Util;
using FenleRix.Models;
using FenleRix.Models.Common.Options;
using System.Xml.Serialization;
using Newtonsoft.Json;
using System.Windows.Threading;
using BetaRegistrationCore;

namespace FenleRix.Controls.Beta
{
	public delegate void ModalClosingHandler(object sender, ModalClosingEventArgs e);
	public delegate void BetaModalCloseHandler(object sender, BetaModalClosingEventArgs e);

}
