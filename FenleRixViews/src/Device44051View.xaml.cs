/*
 * A mouse device view that hands its XAML-named controls to the DeviceMouseBase slots, so the base
 * class can change them by profile state, then merges the base's resource dictionaries into its
 * own resources.
 */
using FenleRix.Controls;
using FenleRix.IPC.Types;
using FenleRix.Util;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LanbeTro;

namespace FenleRix.Views
{
    /// <summary>
    /// Interaction logic for Device44051View.xaml
    /// </summary>
    public partial class Device44051View : DeviceMouseBase
    {
        /// <summary>
        /// Passed to the base constructor and written in hex into the trace message.
        /// </summary>
        public const UInt32 DEVICE_ID = 0x44051;

        /// <summary>
        /// Only loads the XAML; none of the base slots are assigned here.
        /// </summary>
        public Device44051View()
        {
            InitializeComponent();
        }

        public Device44051View(ICoreUI parent, uint devId, uint extId)
            : base(parent, DEVICE_ID, DeviceType.Mouse, extId)
        {
            GarlanixTracer.TraceInformation($"{DEVICE_ID:x} : {extId} ctor - Initialize");

            this.InitializeComponent();
            // Makes the view itself the source for its XAML bindings.
            this.DataContext = this;

            // Setup the base page controls so they can be changed based on profile state
            this.BasePresentationGrid = PresentationGrid;
            this.BaseProductImage = ProductImage;
            this.BaseDeviceTabShade = DeviceTabShade;
            this.BaseDeviceTabControl = DeviceTabControl;
            this.BaseFirstTabItem = FirstTabItem;
            this.BaseSecondTabItem = SecondTabItem;
            this.BaseFirstTabContent = FirstTabContent;
            this.BaseSecondTabContent = SecondTabContent;
            this.BaseGlobalButtonSwapCheckbox = GlobalButtonSwapCheckbox;

            this.BaseIsTabContentSeparated = true;

            this.BaseAppProfStripPanel = AppProfileControl;

            // In WPF a dictionary merged later wins a key lookup over earlier ones, so the order
            // of BaseDictionaries sets precedence.
            foreach (var dict in BaseDictionaries)
            {
                Resources.MergedDictionaries.Add(dict);
            }
        }
    }

}
