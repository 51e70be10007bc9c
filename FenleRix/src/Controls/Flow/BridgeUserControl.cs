/*
 * Shows or hides a plain and a hot element for each side used by a bridge of the
 * CustomHostInfoObject in the DataContext. It watches three levels: replacement of the host's
 * BridgeCollection property, items added to or removed from that collection, and each bridge's
 * SwitchEdge. Events at collection level hide every edge and redraw from all bridges. A SwitchEdge
 * change moves a single bridge through SwitchEdges. A DataContext change detaches from the old
 * host before attaching to the new one.
 */
namespace FenleRix.Controls.Flow
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using Models;

    public partial class BridgeUserControl : UserControl, IComponentConnector
    {
        public static readonly DependencyProperty IsHotCornerEnabledProperty = DependencyProperty.Register("IsHotCornerEnabled",
            typeof(bool), typeof(BridgeUserControl), new PropertyMetadata(false));

        public bool IsHotCornerEnabled
        {
            get { return (bool)GetValue(IsHotCornerEnabledProperty); }
            set { SetValue(IsHotCornerEnabledProperty, value); }
        }

        //
        // Constructors
        //
        public BridgeUserControl()
        {
            // Must run first, because HideAllEdges uses the edge elements it creates.
            InitializeComponent();
            DataContextChanged += BridgeUserControl_DataContextChanged;
            HideAllEdges();
        }
        
        /// <summary>
        /// Runs on every DataContext change, including a change to or from null or from an object
        /// that is not a host.
        /// </summary>
        private void BridgeUserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The previous host's handlers are removed, so its changes no longer redraw this
            // control's edges.
            var oldHostInfo = e.OldValue as CustomHostInfoObject;
            if (null != oldHostInfo)
            {
                DependencyPropertyDescriptor.FromProperty(CustomHostInfoObject.BridgeCollectionProperty, typeof(CustomHostInfoObject)).RemoveValueChanged(oldHostInfo, BridgeCollectionChanged);
                oldHostInfo.BridgeCollection.CollectionChanged -= bridges_CollectionChanged;
                foreach (var bridge in oldHostInfo.BridgeCollection)
                {
                    DependencyPropertyDescriptor.FromProperty(BridgeObject.SwitchEdgeProperty, typeof(BridgeObject)).RemoveValueChanged(bridge, SwitchEdgeChanged);
                }
            }

            // When the new DataContext is not a host, only the old handlers are removed and the
            // edges stay as last drawn.
            var hostInfo = DataContext as CustomHostInfoObject;
            if (null != hostInfo)
            {
                // bridges
                DependencyPropertyDescriptor.FromProperty(CustomHostInfoObject.BridgeCollectionProperty, typeof(CustomHostInfoObject)).AddValueChanged(hostInfo, BridgeCollectionChanged);
                // Called directly because AddValueChanged fires only on later replacements, not
                // for the current collection.
                BridgeCollectionPropertyChanged(hostInfo.BridgeCollection);
            }
        }

        private void BridgeCollectionChanged(object sender, EventArgs e)
        {
            BridgeCollectionPropertyChanged(((CustomHostInfoObject)sender).BridgeCollection);
        }

        private void BridgeCollectionPropertyChanged(ObservableCollection<BridgeObject> bridges)
        {
            // Runs for a new DataContext and for a replaced collection: the collection is drawn and
            // watched.
            RecalculateEdges(bridges);
            // Subscribes the collection itself and every bridge already in it.
            bridges.CollectionChanged += bridges_CollectionChanged;
            foreach (var bridge in bridges)
            {
                DependencyPropertyDescriptor.FromProperty(BridgeObject.SwitchEdgeProperty, typeof(BridgeObject)).AddValueChanged(bridge, SwitchEdgeChanged);
            }
        }

        private void bridges_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var bridges = sender as ObservableCollection<BridgeObject>;
            // Every collection change redraws all edges; only Add and Remove also adjust the
            // per-bridge subscriptions, while Replace, Move and Reset leave them as they are.
            RecalculateEdges(bridges);
            if (NotifyCollectionChangedAction.Add == e.Action)
            {
                foreach (var bridge in e.NewItems)
                {
                    DependencyPropertyDescriptor.FromProperty(BridgeObject.SwitchEdgeProperty, typeof(BridgeObject)).AddValueChanged(bridge, SwitchEdgeChanged);
                }
            }

            if (NotifyCollectionChangedAction.Remove == e.Action)
            {
                foreach (var bridge in e.OldItems)
                {
                    DependencyPropertyDescriptor.FromProperty(BridgeObject.SwitchEdgeProperty, typeof(BridgeObject)).RemoveValueChanged(bridge, SwitchEdgeChanged);
                }
            }
        }

        private void SwitchEdgeChanged(object sender, EventArgs e)
        {
            SwitchEdges((BridgeObject)sender);
        }
        
        private void SwitchEdges(BridgeObject bridge)
        {
            // A bridge whose side did not change needs no work.
            if (bridge.Edge == bridge.SwitchEdge)
            {
                return;
            }

            // The old side stays shown while another bridge of this host still uses it; no case
            // matches Side.None.
            var hostInfo = DataContext as CustomHostInfoObject;
            // If bridges A and B are both on Left and A switches to Top, B still uses Left, so the
            // switch on Side.None matches no case and Left stays shown; Top is then shown and
            // A.Edge becomes Top.
            bool isOldSideStillUsed = null != hostInfo && hostInfo.BridgeCollection.Any(other => other != bridge && other.Edge == bridge.Edge);
            switch (isOldSideStillUsed ? Side.None : bridge.Edge)
            {
                case Side.Left:
                    LeftEdgeHot.Visibility = LeftEdge.Visibility = Visibility.Collapsed;
                    break;
                case Side.Top:
                    TopEdgeHot.Visibility = TopEdge.Visibility = Visibility.Collapsed;
                    break;
                case Side.Right:
                    RightEdgeHot.Visibility = RightEdge.Visibility = Visibility.Collapsed;
                    break;
                case Side.Bottom:
                    BottomEdgeHot.Visibility = BottomEdge.Visibility = Visibility.Collapsed;
                    break;
            }

            // The new side is shown unconditionally, even if it is already visible.
            switch (bridge.SwitchEdge)
            {
                case Side.Left:
                    LeftEdgeHot.Visibility = LeftEdge.Visibility = Visibility.Visible;
                    break;
                case Side.Top:
                    TopEdgeHot.Visibility = TopEdge.Visibility = Visibility.Visible;
                    break;
                case Side.Right:
                    RightEdgeHot.Visibility = RightEdge.Visibility = Visibility.Visible;
                    break;
                case Side.Bottom:
                    BottomEdgeHot.Visibility = BottomEdge.Visibility = Visibility.Visible;
                    break;
            }

            // Recording the new side lets later SwitchEdges comparisons and RecalculateEdges use
            // it.
            bridge.Edge = bridge.SwitchEdge;
        }

        /// <summary>
        /// Shows the union of the bridges' sides; an empty collection leaves all four sides hidden,
        /// and several bridges on one side show it once.
        /// </summary>
        private void RecalculateEdges(ObservableCollection<BridgeObject> bridges)
        {
            HideAllEdges();
            foreach (var inner in bridges)
            {
                switch (inner.Edge)
                {
                    case Side.Left:
                        LeftEdgeHot.Visibility = LeftEdge.Visibility = Visibility.Visible;
                        break;
                    case Side.Top:
                        TopEdgeHot.Visibility = TopEdge.Visibility = Visibility.Visible;
                        break;
                    case Side.Right:
                        RightEdgeHot.Visibility = RightEdge.Visibility = Visibility.Visible;
                        break;
                    case Side.Bottom:
                        BottomEdgeHot.Visibility = BottomEdge.Visibility = Visibility.Visible;
                        break;
                }
            }
        }

        /// <summary>
        /// Each side's plain and hot elements are always toggled together.
        /// </summary>
        private void HideAllEdges()
        {
            LeftEdgeHot.Visibility = LeftEdge.Visibility = Visibility.Collapsed;
            TopEdgeHot.Visibility = TopEdge.Visibility = Visibility.Collapsed;
            RightEdgeHot.Visibility = RightEdge.Visibility = Visibility.Collapsed;
            BottomEdgeHot.Visibility = BottomEdge.Visibility = Visibility.Collapsed;
        }
    }
}
