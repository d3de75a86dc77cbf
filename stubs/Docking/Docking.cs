// Stand-in for the docking controls: a dock site, split containers, tool windows and a tabbed
// document host. Plain WPF: a split container lays its children out side by side (or one above the
// other) in equal parts, a tool window shows its content in its container, and document windows are
// the tabs of the host's TabbedMdiContainer. Docking a document window adds it to the host's items
// and to the site's Documents, Close removes it from both.

using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.actiprosoftware.com/winfx/xaml/docking", "ActiproSoftware.Windows.Controls.Docking")]

namespace ActiproSoftware.Windows.Controls.Docking
{
    public class DockSite : ContentControl
    {
        private TabbedMdiHost mdiHost;

        public DockSite()
        {
            Documents = new ObservableCollection<DocumentWindow>();
        }

        public ObservableCollection<DocumentWindow> Documents { get; private set; }

        /// <summary>
        /// Raised before a docking window's context menu opens; handlers may change its items.
        /// </summary>
        public event EventHandler<DockingWindowContextMenuEventArgs> WindowContextMenu;

        internal void OnWindowContextMenu(ContextMenu contextMenu)
        {
            WindowContextMenu?.Invoke(this, new DockingWindowContextMenuEventArgs(contextMenu));
        }

        /// <summary>
        /// The tabbed document host inside this site, found once in the logical tree.
        /// </summary>
        internal TabbedMdiHost MdiHost
        {
            get
            {
                if (mdiHost == null)
                    mdiHost = FindMdiHost(this);
                return mdiHost;
            }
        }

        private static TabbedMdiHost FindMdiHost(DependencyObject node)
        {
            foreach (object child in LogicalTreeHelper.GetChildren(node))
            {
                TabbedMdiHost found = child as TabbedMdiHost;
                if (found == null && child is DependencyObject)
                    found = FindMdiHost((DependencyObject)child);
                if (found != null)
                    return found;
            }
            return null;
        }
    }

    public class DockingWindowContextMenuEventArgs : EventArgs
    {
        public DockingWindowContextMenuEventArgs(ContextMenu contextMenu)
        {
            ContextMenu = contextMenu;
        }

        public ContextMenu ContextMenu { get; private set; }
    }

    /// <summary>
    /// Lays its visible children out in equal parts, side by side when Horizontal, one above the
    /// other when Vertical.
    /// </summary>
    public class SplitContainer : UniformGrid
    {
        private Orientation orientation;

        public SplitContainer()
        {
            Orientation = Orientation.Horizontal;
        }

        public Orientation Orientation
        {
            get { return orientation; }
            set
            {
                orientation = value;
                Rows = value == Orientation.Horizontal ? 1 : 0;
                Columns = value == Orientation.Horizontal ? 0 : 1;
            }
        }
    }

    public class ToolWindowContainer : ItemsControl
    {
        public ToolWindowContainer()
        {
            // The tool windows fill the container instead of stacking at their desired height.
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(Grid)));
        }
    }

    public class ToolWindow : ContentControl
    {
        /// <summary>
        /// Hides the tool window's container, so the split gives its room to the others.
        /// </summary>
        public void AutoHide()
        {
            Container.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shows the tool window's container again.
        /// </summary>
        public void Dock()
        {
            Container.Visibility = Visibility.Visible;
        }

        private UIElement Container
        {
            get { return Parent as UIElement ?? this; }
        }
    }

    public class Workspace : ContentControl
    {
    }

    /// <summary>
    /// Its content is the TabbedMdiContainer that holds the document windows, made up front.
    /// </summary>
    public class TabbedMdiHost : ContentControl
    {
        public TabbedMdiHost()
        {
            Content = new TabbedMdiContainer();
        }

        public bool IsCloseButtonOnTab { get; set; }
    }

    public class TabbedMdiContainer : TabControl
    {
    }

    /// <summary>
    /// A tab of the host: its header is the title and, when the host has close buttons on its tabs
    /// and the window can be closed, a close button. A right click on the tab opens a context menu
    /// with Close, which the dock site's WindowContextMenu handlers see first.
    /// </summary>
    public class DocumentWindow : TabItem
    {
        private readonly DockSite dockSite;
        private readonly TextBlock titleText = new TextBlock();
        private readonly Button closeButton = new Button() { Content = "x", Margin = new Thickness(6, 0, 0, 0), Padding = new Thickness(3, 0, 3, 0) };
        private TabbedMdiHost host;
        private bool canClose = true;

        public DocumentWindow(DockSite dockSite)
        {
            this.dockSite = dockSite;
            StackPanel header = new StackPanel() { Orientation = Orientation.Horizontal };
            header.Children.Add(titleText);
            header.Children.Add(closeButton);
            Header = header;
            closeButton.Visibility = Visibility.Collapsed;
            closeButton.Click += (s, e) => Close();
        }

        public string Title
        {
            get { return titleText.Text; }
            set { titleText.Text = value; }
        }

        public bool CanClose
        {
            get { return canClose; }
            set
            {
                canClose = value;
                UpdateCloseButton();
            }
        }

        public bool CanDrag { get; set; }

        /// <summary>
        /// Adds the window to the host's tabs and to the site's documents.
        /// </summary>
        public void Dock()
        {
            host = dockSite.MdiHost;
            ItemsControl container = (ItemsControl)host.Content;
            if (!container.Items.Contains(this))
                container.Items.Add(this);
            if (!dockSite.Documents.Contains(this))
                dockSite.Documents.Add(this);
            UpdateCloseButton();
        }

        /// <summary>
        /// Removes the window from the host's tabs and the site's documents. A window that was
        /// never shown gets no Unloaded from WPF, so it is raised here.
        /// </summary>
        public void Close()
        {
            if (host != null)
                ((ItemsControl)host.Content).Items.Remove(this);
            dockSite.Documents.Remove(this);
            if (!IsLoaded)
                RaiseEvent(new RoutedEventArgs(UnloadedEvent, this));
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonUp(e);
            ContextMenu menu = new ContextMenu();
            MenuItem closeItem = new MenuItem() { Header = "Close", CommandTarget = this, IsEnabled = CanClose };
            closeItem.Click += (s, a) => Close();
            menu.Items.Add(closeItem);
            dockSite.OnWindowContextMenu(menu);
            menu.PlacementTarget = this;
            menu.IsOpen = true;
            e.Handled = true;
        }

        private void UpdateCloseButton()
        {
            closeButton.Visibility = host != null && host.IsCloseButtonOnTab && canClose ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
