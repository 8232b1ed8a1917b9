/*
 * Shows one device's properties as a grid of collapsible panels. On load, retrieveAssetAndDisplay
 * fetches the device's XML and identity values through late-bound COM calls, simplifies the XML
 * with Parser.DoSimpleTransform, applies attribute updates and XSLT files found under the server's
 * Tools\Properties directory, then walks the resulting document to add a Device panel, a Versions
 * panel and one panel per remaining section. The panel builders share gridRow and gridCol, which
 * the caller recomputes after each panel, so panels fill each column top to bottom before moving
 * right. An optional extended query runs on a thread-pool thread, sends diagnosticXmlTemplate
 * through SS_ApiEx and passes each result section back to the UI thread, which adds new panels or
 * extends existing ones. Window size and state are saved to isolated storage on close and read
 * back in OnInitialized before WindowLoaded applies them.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Reflection;
using System.Windows.Input;
using SmartSystemXmlTool;

namespace WindowsApplication1
{
    public partial class Window1 : Window
    {
        #region Fields

        /// <summary>
        /// Child element names that MakeExpander leaves out, but only when the node it is building
        /// is itself named Identity; the names are compared exactly, case included.
        /// </summary>
        private List<string> identityMasked = new List<string>(
            new string[] { 
                "Type",
                "Family",
                "Model", 
                "ServerVersion",
                "Version",
                "IqQueueName",
                "IqCoreName",
                "SSConfigDir"
            });

        /// <summary>
        /// Children of Subsystems that the loop in retrieveAssetAndDisplay never passes to
        /// MakeExpander. Memory and Storage are listed because that method gives them their own
        /// panels just before the loop, so listing them prevents a second copy. Device, System and
        /// SSFileTransfer values are read directly by fixed XPaths in the Device and Versions
        /// panels.
        /// </summary>
        private List<string> subsystemsMasked = new List<string>(
            new string[] { 
                "SSFileTransfer",
                "SSPB",
                "System",
                "Firmware",
                "SS_Ref_Client",
                "SSMessage",
                "Device",
                "Memory",
                "Storage"
            });

        /// <summary>
        /// Direct children of the document element that retrieveAssetAndDisplay skips entirely.
        /// Identity and Ready-to-Work values appear in the Device panel instead, where
        /// MakeDeviceExpander picks them out with fixed XPaths.
        /// </summary>
        private List<string> toplevelMasked = new List<string>(
            new string[] { 
                "Reasons",
                "Identity",
                "Ready-to-Work",
            });

        /// <summary>
        /// HKLM key whose RootPath value is the server install directory. getServerPath and
        /// updateSimpleAssetMessage both read it. updateSimpleAssetMessage appends
        /// Tools\Properties\ directly to the value, so the resulting path is only well formed when
        /// RootPath ends with a backslash.
        /// </summary>
        private const string REGISTRY_SOFTWARE_STORE_KEY = @"Software\Intermec\SmartSystem\Server\Software Store";
        /// <summary>
        /// Key that RetrieveAdditionalInfo opens read-only. It holds ConnectionTimeout, which is
        /// read as a string, and DebugLevel, which is read as binary, for the extended query.
        /// </summary>
        private const string REGISTRY_KEY_SERVER = @"Software\Intermec\SmartSystem\Server";
        private const string REGISTRY_VALUE_CONNECTION_TIMEOUT = "ConnectionTimeout";
        private const string REGISTRY_VALUE_DEBUG_LEVEL = "DebugLevel";

        private const string REGISTRY_KEY_PROPERTYVIEWER = @"Software\Intermec\SmartSystem\Server\PropertyViewer";
        private const string REGISTRY_VALUE_IS_MAXIMIZED = "IsMaximized";
        private const string REGISTRY_VALUE_HEIGHT = "Height";
        private const string REGISTRY_VALUE_WIDTH = "Width";

        /// <summary>
        /// Output of Parser.DoSimpleTransform on the raw message. dom and xpd are loaded from it,
        /// and initializeTitle parses it again on its own, so the window title ignores later edits
        /// that the update files make to dom.
        /// </summary>
        private string simpleAssetMessageXml;
        /// <summary>
        /// Raw asset XML from the COM server. retrieveAssetMessage sets it to null on any failure,
        /// and retrieveAssetAndDisplay takes null as the signal to shut the application down.
        /// </summary>
        private string rawAssetMessageXml;
        /// <summary>
        /// Identity strings that retrieveAssetMessage fills from the COM server for one queue name.
        /// Type, family and model form the icon lookup hash; core name and client name address the
        /// extended DoAction query; strName is appended to the window title.
        /// </summary>
        private string strType;
        private string strFamily;
        private string strModel;
        private string strCoreName;
        private string strClientName;
        private string strName;
        /// <summary>
        /// Icon file paths chosen in retrieveAssetMessage. Each one falls back to a generic
        /// ALL~ALL~ALL file under serverPath\Icons when the path from the table does not exist.
        /// getIconPath maps a state number to one of them.
        /// </summary>
        private string iconOn;
        private string iconOff;
        private string iconBlink;
        private string iconDisc;
        private string iconBusy;
        /// <summary>
        /// Device state from GetStateByQueueName. getIconPath maps it to the Device panel's header
        /// icon. A value of 5 also disables the extended-info menu item unless the viewer is
        /// debugging.
        /// </summary>
        private int statVal;

        /// <summary>
        /// Working copy of the simplified message. updateSimpleAssetMessage edits it in place and
        /// may replace its whole content through XSLT. Every panel builder reads from it after
        /// that.
        /// </summary>
        private XmlDocument dom;
        private XPathDocument xpd;

        /// <summary>
        /// Cell for the next panel. Callers set both before calling a builder and recompute them
        /// after each success as index % rows and index / rows. With two rows, panels 0, 1 and 2
        /// land at (row 0, col 0), (1, 0) and (0, 1).
        /// </summary>
        private int gridRow = 0, gridCol = 0;

        /// <summary>
        /// Fallback values used when no settings were saved. OnInitialized overwrites them from
        /// isolated storage, and WindowLoaded applies them to the window.
        /// </summary>
        private WindowState restoreWindowState = WindowState.Maximized;
        private double restoreWindowHeight = 525;
        private double restoreWindowWidth = 650;

        private string serverPath;

        /// <summary>
        /// Set when the application properties contain a debug entry. RetrieveAdditionalInfo then
        /// reads its reply from a local file instead of connecting, and retrieveAssetMessage no
        /// longer disables the menu item for state 5.
        /// </summary>
        private bool amDebugging = false;

        private Thickness thicknessStackPanel = new Thickness(15, 15, 0, 0);

        /// <summary>
        /// One brush instance that every panel border shares, so all borders use the same diagonal
        /// gray gradient.
        /// </summary>
        private LinearGradientBrush brushExpanderBorder =
            new LinearGradientBrush(Colors.LightGray, Colors.DarkGray, 45);

        /// <summary>
        /// Set on the first extended retrieval. OnRefreshClick checks it and repeats the extended
        /// retrieval after rebuilding the grid, so extended panels survive a refresh.
        /// </summary>
        private bool hasRetrievedExtendedInfo = false;

        /// <summary>
        /// Result codes returned by the SS_ApiEx Connect and DoAction calls. Only E_SUCCESS and
        /// E_SSAPI_OPERATION_FAILED are tested by value. Other codes become member names in error
        /// messages through Enum.GetName, which returns null for a code not listed here, so such a
        /// message ends right after its prefix.
        /// </summary>
        private enum SSErrorInfoEnum : uint
        {
            E_ICCE_BAD_INSTANCE = 0xC16B000B,
            E_ICCE_BAD_NAME = 0xC16B0009,
            E_ICCE_BAD_VALUE = 0xC16B000A,
            E_ICCE_MISSING_ATTRIBUTE = 0xC16B0007,
            E_ICCE_OPEN_INPUT_FAILED = 0xC16B0001,
            E_ICCE_OPEN_OUTPUT_FAILED = 0xC16B0004,
            E_ICCE_PARSE_INPUT_FAILED = 0xC16B0003,
            E_ICCE_READ_INPUT_FAILED = 0xC16B0002,
            E_ICCE_SERVICE_IS_UNAVAILABLE = 0xC16B000D,
            E_ICCE_TAG_OUT_OF_CONTEXT = 0xC16B0008,
            E_ICCE_UNRECOGNIZED_XML_TAG = 0xC16B0006,
            E_ICCE_VERSION_MISMATCH = 0xC16B000C,
            E_ICCE_WRITE_OUTPUT_FAILED = 0xC16B0005,
            E_ITCCONFIG_CONN_NOT_OPENED = 0xC16E0007,
            E_ITCCONFIG_CREATE_DOM_FAILED = 0xC16E0009,
            E_ITCCONFIG_OPEN_CONN_FAILED = 0xC16E0002,
            E_ITCCONFIG_OPEN_FILE_FAILED = 0xC16E000A,
            E_ITCCONFIG_OPERATION_FAILED = 0xC16E0001,
            E_ITCCONFIG_RCV_BUFFER_TOO_SMALL = 0xC16E0006,
            E_ITCCONFIG_RCV_RESP_FAILED = 0xC16E0004,
            E_ITCCONFIG_RCV_TIMEOUT = 0xC16E0005,
            E_ITCCONFIG_READ_FILE_FAILED = 0xC16E0008,
            E_ITCCONFIG_SEND_REQ_FAILED = 0xC16E0003,
            E_SSAPI_CONN_NOT_OPENED = 0xC16E0027,
            E_SSAPI_CREATE_DOM_FAILED = 0xC16E0029,
            E_SSAPI_FUNCTION_UNAVAILABLE = 0xC16E0033,
            E_SSAPI_INVALID_EVENT = 0xC16E002F,
            E_SSAPI_INVALID_PARM = 0xC16E0032,
            E_SSAPI_MALFORMED_XML = 0xC16E0031,
            E_SSAPI_MISSING_REQUIRED_PARM = 0xC16E002E,
            E_SSAPI_NO_MORE_CONNECTION_ALLOWED = 0xC16E002C,
            E_SSAPI_OPEN_CONN_FAILED = 0xC16E0022,
            E_SSAPI_OPEN_FILE_FAILED = 0xC16E002A,
            E_SSAPI_OPERATION_FAILED = 0xC16E0021,
            E_SSAPI_RCV_BUFFER_TOO_SMALL = 0xC16E0026,
            E_SSAPI_RCV_RESP_FAILED = 0xC16E0024,
            E_SSAPI_RCV_TIMEOUT = 0xC16E0025,
            E_SSAPI_READ_FILE_FAILED = 0xC16E0028,
            E_SSAPI_SEND_REQ_FAILED = 0xC16E0023,
            E_SSAPI_SYS_RSC_ALLOC_FAILED = 0xC16E002D,
            E_SSAPI_TIMEOUT = 0xC16E0030,
            E_SSAPI_XML_MATCH_NOT_FOUND = 0xC16E002B,
            E_SUCCESS = 0x0
        }

        /// <summary>
        /// Request body sent with the Get action in RetrieveAdditionalInfo. Groups marked
        /// Instance="*" return one Group per instance, which is why Processes,
        /// InstalledApplications and Network Adapters are later read with SelectNodes. The Group
        /// and Field names here are the ones the Create and Process handlers match on.
        /// </summary>
        private string diagnosticXmlTemplate = @"
	<Subsystem Name=""Device Monitor"">
		<Group Name=""Diagnostics"">
			<Group Name=""Processes"" Instance=""*"">
				<Field Name=""Name""/>
				<Field Name=""Id""/>
				<Field Name=""ThreadCount""/>
			</Group>
			<Group Name=""Display"">
				<Field Name=""Width""/>
				<Field Name=""Height""/>
				<Field Name=""Colors""/>
			</Group>
			<Group Name=""InstalledApplications"" Instance=""*"">
				<Field Name=""Name""/>
			</Group>
			<Group Name=""Battery"">
				<Field Name=""ID""/>
				<Field Name=""State""/>
				<Field Name=""PartNumber""/>
				<Field Name=""Usage""/>
			</Group>
			<Group Name=""Network Adapters"" Instance=""*"">
				<Field Name=""AdapterIndex""/>
				<Field Name=""Name""/>
				<Field Name=""IPAddress""/>
				<Field Name=""SubnetMask""/>
				<Field Name=""MAC Address""/>
				<Field Name=""Gateway""/>
				<Field Name=""UseDHCP""/>
				<Field Name=""LinkSpeed""/>
			</Group>
			<Group Name=""WLANInfo"">
				<Field Name=""AdapterIndex""/>
				<Field Name=""AttachedAP""/>
				<Field Name=""SSID""/>
				<Field Name=""SignalStrength""/>
			</Group>
			<Group Name=""WWANInfo"">
				<Field Name=""AdapterIndex""/>
				<Field Name=""RadioManufacturer""/>
				<Field Name=""RadioModel""/>
				<Field Name=""IMEI_ESN""/>
				<Field Name=""SignalStrength""/>
				<Field Name=""PhoneNumber""/>
				<Field Name=""Operator""/>
			</Group>
		</Group>
	</Subsystem>";

        #endregion

        #region Callbacks
        /// <summary>
        /// Loaded handler. It applies the size and state that OnInitialized restored, then builds
        /// every panel, so panel layout starts once the window has its restored size.
        /// </summary>
        void WindowLoaded(object sender, EventArgs e)
        {
            // if there is a width and height, use it
            this.Height = restoreWindowHeight;
            this.Width = restoreWindowWidth;

            this.WindowState = restoreWindowState;

            retrieveAssetAndDisplay();
        }
        #endregion

        #region Retrieval & Display

        /// <summary>
        /// Fetches the asset, prepares dom, sets the title and adds panels in a fixed order:
        /// Device, Versions, Memory, Storage, then each unmasked top-level node and each eligible
        /// subsystem in document order. Any exception has its full text shown and then ends the
        /// application. OnRefreshClick calls this method again after clearing the grid, so dom, the
        /// COM-derived fields and the menu state are rebuilt on every call.
        /// </summary>
        private void retrieveAssetAndDisplay()
        {
            // serverPath must be read before anything else, because the window icon below and the
            // icon fallbacks in retrieveAssetMessage both build file paths on it.
            try
            {
                // server path is read from the registry
                serverPath = getServerPath();

                // retrieve "global" icon
                this.Icon = BitmapFrame.Create(new Uri("file:" + serverPath +
                    "\\Icons\\Software~ALL~ALL~Off.ico"));

                // check for debug
                if (Application.Current.Properties.Contains("debug"))
                {
                    // Only the presence of the debug key is checked; its value is never read.
                    amDebugging = true;
                }

                // rawAssetMessageXml is not null if the retrieval succeeded
                retrieveAssetMessage((string)Application.Current.Properties["concatenatedQueueName"]);

                // Null covers every failure inside retrieveAssetMessage. Its catch has already
                // shown a message, so the shutdown here shows none.
                if (this.rawAssetMessageXml == null)
                {
                    // retrieval failed
                    Application.Current.Shutdown();
                    // Shutdown does not end this method by itself, so the return stops the code
                    // below from running against a null message.
                    return;
                }

                // setup the xml document that we'll pass through xml transforms
                this.dom = new XmlDocument();
                // A null resolver keeps LoadXml from fetching any external DTD or entity that the
                // message refers to.
                this.dom.XmlResolver = null;

                // property viewer-specific xml transformation
                performSimpleTransform();

                // dom and xpd are both built from the string that performSimpleTransform just
                // produced, so that call must come first. updateSimpleAssetMessage then edits dom
                // alone, and initializeTitle reads the unedited string.
                dom.LoadXml(simpleAssetMessageXml);
                xpd = new XPathDocument(new StringReader(this.simpleAssetMessageXml));

                // see if there is an update file that user has defined
                updateSimpleAssetMessage();

                // set the title of the viewer window
                initializeTitle();

                // The extended query needs a client version of at least 3.4. The version text is
                // cut after its second dot and parsed with '.' forced as the decimal separator,
                // whatever the installed culture uses. For "3.5.2", the dots are at 1 and 3,
                // Substring(0, 3) is "3.5", and the result is 3.5. With fewer than two dots
                // Substring throws, the empty catch leaves 0, and the menu item is disabled.
                double dblVersion = 0;
                // This lookup runs after the update files were applied, so an update transform can
                // change the version that is seen here.
                XmlNode nodeVersion = dom.SelectSingleNode("//SS_Client/Subsystems/SS_Ref_Client/Info/Version");
                if (nodeVersion != null)
                {
                    try
                    {
                        string strVersion = nodeVersion.InnerText;
                        if (strVersion != null && strVersion != string.Empty)
                        {
                            int iDotLoc = strVersion.IndexOf('.', 0);
                            int iDot2Loc = strVersion.IndexOf('.', iDotLoc + 1);
                            string strDblVersion = strVersion.Substring(0, iDot2Loc);
                            System.Globalization.CultureInfo culInfo = System.Globalization.CultureInfo.InstalledUICulture;
                            System.Globalization.NumberFormatInfo nfi;
                            nfi = (System.Globalization.NumberFormatInfo)culInfo.NumberFormat.Clone();
                            nfi.NumberDecimalSeparator = ".";
                            dblVersion = Convert.ToDouble(strDblVersion, nfi);
                        }
                    }
                    catch (Exception) { }
                }

                // Versions below 3.4, and versions that could not be parsed, disable the
                // extended-info menu item. retrieveAssetMessage may already have disabled it for
                // state 5.
                if (dblVersion < 3.4)
                {
                    this.getExtendedInfoItem.IsEnabled = false;
                }

                // counter of procesed nodes
                int index = 0;

                // Set background of grid, so that space between expanders appears blue
                this.myGrid.Background = new SolidColorBrush(Color.FromArgb(0xFF, 0x6D, 0x8C, 0xDE));

                // Device health and status
                MakeDeviceExpander();
                // The Device and Versions panels are placed and advance index even when their
                // detail lists come out empty.
                index++;

                // Column-major placement: index % rows picks the row and index / rows picks the
                // column. The builders add a column when gridCol reaches ColumnDefinitions.Count.
                gridRow = index % this.myGrid.RowDefinitions.Count;
                gridCol = index / this.myGrid.RowDefinitions.Count;

                // Process version info for the OS, Config / File transfer clients
                MakeVersionsExpander();
                index++;

                gridRow = index % this.myGrid.RowDefinitions.Count;
                gridCol = index / this.myGrid.RowDefinitions.Count;

                // Memory and Storage get panels before the generic loop. MakeExpander returns
                // false when nothing would be shown; index then stays put, and the next panel
                // takes the same cell.
                XmlNode nodeMemoryConsolidated = dom.SelectSingleNode("//SS_Client/Subsystems/Memory");
                if (nodeMemoryConsolidated != null)
                {
                    if (MakeExpander(nodeMemoryConsolidated))
                    {
                        index++;
                        gridRow = index % this.myGrid.RowDefinitions.Count;
                        gridCol = index / this.myGrid.RowDefinitions.Count;
                    }
                }

                XmlNode nodeStorageConsolidated = dom.SelectSingleNode("//SS_Client/Subsystems/Storage");
                if (nodeStorageConsolidated != null)
                {
                    if (MakeExpander(nodeStorageConsolidated))
                    {
                        index++;
                        gridRow = index % this.myGrid.RowDefinitions.Count;
                        gridCol = index / this.myGrid.RowDefinitions.Count;
                    }
                }

                // Walks top-level nodes in document order. Children of Subsystems are considered
                // one by one, and any other unmasked top-level node becomes a single panel.
                foreach (XmlNode nodeDependent in dom.DocumentElement.ChildNodes)
                {
                    if (this.toplevelMasked.Contains(nodeDependent.Name))
                    {
                        continue;
                    }

                    // only handle "subsystems" container here
                    if (nodeDependent.Name == "Subsystems")
                    {
                        // Subsystems whose only content is a version, either Info/Version or a
                        // bare Version, are skipped because MakeVersionsExpander already lists
                        // them. Masked names and nodes with a DoNotShow attribute are skipped
                        // next. The Attributes null check covers non-element children such as
                        // comments.
                        foreach (XmlNode node in nodeDependent.ChildNodes)
                        {
                            // don't show subsystem version info with no contents
                            if ((node.ChildNodes.Count == 1 &&
                                node.ChildNodes[0].Name == "Info") &&
                                (node.ChildNodes[0].ChildNodes.Count == 1) &&
                                (node.ChildNodes[0].ChildNodes[0].Name == "Version"))
                            {
                                // skip
                                continue;
                            }
                            else if ((node.ChildNodes.Count == 1 && node.ChildNodes[0].Name == "Version"))
                            {
                                // skip
                                continue;
                            }

                            else if (this.subsystemsMasked.Contains(node.Name))
                            {
                                // Masked subsystems are read elsewhere by fixed XPath, or they got
                                // their own panel earlier in this method.
                                continue;
                            }

                            else if (node.Attributes != null && node.Attributes["DoNotShow"] != null)
                            {
                                // skip
                                continue;
                            }

                            // make expander
                            else if (MakeExpander(node))
                            {
                                // if made expander area, increment row and col vars
                                index++;
                                // Advanced only when a panel was actually added, so empty sections
                                // leave no gap in the grid.
                                gridRow = index % this.myGrid.RowDefinitions.Count;
                                gridCol = index / this.myGrid.RowDefinitions.Count;
                            }
                        }
                        continue;
                    }

                    // create expander
                    else if (MakeExpander(nodeDependent))
                    {
                        // if made expander area, increment row and col vars
                        index++;
                        gridRow = index % this.myGrid.RowDefinitions.Count;
                        gridCol = index / this.myGrid.RowDefinitions.Count;
                    }
                }
            }
            catch (Exception e)
            {
                // Catches any failure during retrieval, transformation or layout, shows the full
                // exception text, then ends the application.
                MessageBox.Show(e.ToString());
                Application.Current.Shutdown();
            }
        }
        #endregion

        #region Make and build expanders

        /// <summary>
        /// Builds the fixed Device panel at gridRow/gridCol from specific Identity, Device/Info and
        /// Ready-to-Work values. Each line is added only when its node exists. The header icon
        /// comes from getIconPath(statVal), so retrieveAssetMessage must have run first. The
        /// nesting of StackPanel, Border, Expander, ScrollViewer and StackPanel is the shape that
        /// the later searches in ProcessWLANInfo and ProcessBatteryInfo walk through.
        /// </summary>
        private void MakeDeviceExpander()
        {
            // holds the clickable title and the info
            StackPanel sp = new StackPanel();

            // add new columns to the grid, until we have enough
            if (this.gridCol >= this.myGrid.ColumnDefinitions.Count)
            {
                // Adds at most one column per call. That is enough because the callers advance
                // index by one per panel, so gridCol grows by at most one at a time.
                ColumnDefinition cd = new ColumnDefinition();
                cd.Width = new System.Windows.GridLength(350);
                this.myGrid.ColumnDefinitions.Add(cd);
            }

            Grid.SetRow(sp, gridRow);
            Grid.SetColumn(sp, gridCol);

            sp.Background = new SolidColorBrush(Color.FromArgb(0xFF, 0x6D, 0x8C, 0xDE));
            sp.Margin = this.thicknessStackPanel;

            Border bdrMaintainColors = new Border();
            // The opaque border supplies the visible light panel colour. The expander is later
            // given the same colour at alpha 0x01, which lets the border show through.
            bdrMaintainColors.Background = new SolidColorBrush(Color.FromArgb(0xFF, 0xD7, 0xDE, 0xF8));
            bdrMaintainColors.BorderBrush = this.brushExpanderBorder;
            bdrMaintainColors.BorderThickness = new Thickness(2.0);

            Expander expander = new Expander();
            bdrMaintainColors.Child = expander;

            // holds the icon and the header text for the expander title
            System.Windows.Controls.Primitives.BulletDecorator bullet =
                new System.Windows.Controls.Primitives.BulletDecorator();
            Image img = new Image();
            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            bi.UriSource = new Uri(getIconPath(statVal));
            bi.EndInit();
            img.Source = bi;
            img.Width = 32;
            bullet.Bullet = img;

            // the clickable title text with bullet icon
            TextBlock tb = new TextBlock();
            tb.Text = "Device";
            tb.FontWeight = System.Windows.FontWeights.Bold;
            tb.Margin = new Thickness(20, 0, 0, 0);
            tb.Foreground = Brushes.DarkSlateBlue;
            bullet.Child = tb;

            expander.Header = bullet;  // present the icon and title to parent

            // the stackpanel that holds the info
            StackPanel spDetail = new StackPanel();
            // Each line's fixed label can be replaced by the node's DisplayName attribute, and its
            // Description becomes a tooltip, through addDescriptionToolTipAndUpdateDisplayName.
            XmlNode nodeValue = dom.SelectSingleNode("//SS_Client/Identity/HardwareConfiguration");

            TextBlock tbDetail;
            if (nodeValue != null)
            {
                tbDetail = new TextBlock();
                tbDetail.Text = "Hardware Configuration: " + nodeValue.InnerXml;
                addDescriptionToolTipAndUpdateDisplayName(nodeValue, nodeValue, tbDetail);
                spDetail.Children.Add(tbDetail);
            }

            nodeValue = dom.SelectSingleNode("//SS_Client/Identity/UniqueId");
            if (nodeValue != null)
            {
                tbDetail = new TextBlock();
                tbDetail.Text = "Unique ID: " + nodeValue.InnerXml;
                addDescriptionToolTipAndUpdateDisplayName(nodeValue, nodeValue, tbDetail);
                spDetail.Children.Add(tbDetail);
            }

            nodeValue = dom.SelectSingleNode("//SS_Client/Identity/IPAddress");
            if (nodeValue != null)
            {
                tbDetail = new TextBlock();
                tbDetail.Text = "IP Address: " + nodeValue.InnerXml;
                addDescriptionToolTipAndUpdateDisplayName(nodeValue, nodeValue, tbDetail);
                spDetail.Children.Add(tbDetail);
            }

            nodeValue = dom.SelectSingleNode("//SS_Client/Subsystems/Device/Info/Manufacture_Date");
            if (nodeValue != null)
            {
                tbDetail = new TextBlock();
                tbDetail.Text = "Manufacture Date: " + nodeValue.InnerXml;
                addDescriptionToolTipAndUpdateDisplayName(nodeValue, nodeValue, tbDetail);
                spDetail.Children.Add(tbDetail);
            }

            nodeValue = dom.SelectSingleNode("//SS_Client/Identity/OSNameVer");
            if (nodeValue != null)
            {
                tbDetail = new TextBlock();
                // Unlike the other lines, this one uses the element name itself as the label,
                // unless a DisplayName attribute overrides it.
                tbDetail.Text = nodeValue.Name + ": " + nodeValue.InnerXml;
                addDescriptionToolTipAndUpdateDisplayName(nodeValue, nodeValue, tbDetail);
                spDetail.Children.Add(tbDetail);
            }

            nodeValue = dom.SelectSingleNode("//SS_Client/Subsystems/Device/Info/Service_Date");
            if (nodeValue != null)
            {
                tbDetail = new TextBlock();
                tbDetail.Text = "Service Date: " + nodeValue.InnerXml;
                addDescriptionToolTipAndUpdateDisplayName(nodeValue, nodeValue, tbDetail);
                spDetail.Children.Add(tbDetail);
            }

            nodeValue = dom.SelectSingleNode("//SS_Client/Ready-to-Work/Reason");
            if (nodeValue != null)
            {
                tbDetail = new TextBlock();
                tbDetail.Text = "Reason: " + nodeValue.InnerXml;
                addDescriptionToolTipAndUpdateDisplayName(nodeValue, nodeValue, tbDetail);
                spDetail.Children.Add(tbDetail);
            }

            nodeValue = dom.SelectSingleNode("//SS_Client/Ready-to-Work/Time");
            DateTime dt;
            if (nodeValue != null)
            {
                StringBuilder sb = new StringBuilder(nodeValue.InnerXml);
                // Colons within the first 11 characters become spaces and later colons stay, so
                // the date part is separated by spaces while the time keeps its colons for
                // DateTime.TryParse. The value must be at least 11 characters long; otherwise
                // Replace throws ArgumentOutOfRangeException, which ends in
                // retrieveAssetAndDisplay's catch. A result that still fails to parse simply omits
                // the line.
                sb.Replace(':', ' ', 0, 11);

                if (DateTime.TryParse(sb.ToString(), out dt))
                {
                    // make string just date and time without secs
                    tbDetail = new TextBlock();
                    // The "g" format is the current culture's short date plus short time, which
                    // drops the seconds.
                    tbDetail.Text = "Last Update: " + dt.ToString("g");
                    addDescriptionToolTipAndUpdateDisplayName(nodeValue, nodeValue, tbDetail);
                    spDetail.Children.Add(tbDetail);
                }
            }

            ScrollViewer scroll = new ScrollViewer();
            scroll.Content = spDetail;
            // A fixed height of 170 keeps every panel the same size; longer detail lists scroll
            // inside the panel.
            scroll.Height = 170;
            scroll.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

            expander.Content = scroll;
            expander.Width = 325;
            // Alpha 0x01 makes the expander almost transparent, so the border's opaque colour
            // shows behind it.
            expander.Background = new SolidColorBrush(Color.FromArgb(0x01, 0xD7, 0xDE, 0xF8));
            expander.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            expander.IsExpanded = true;

            // add to stackpanel, add stackpanel to grid
            sp.Children.Add(bdrMaintainColors);
            this.myGrid.Children.Add(sp);
        }

        /// <summary>
        /// Decorates a detail TextBlock from nodeMain's attributes. A non-empty Description becomes
        /// the tooltip. A non-empty DisplayName replaces the whole text with "DisplayName: value",
        /// where the value comes from nodeValue's InnerXml. Two separate nodes let
        /// MakeVersionsExpander use the subsystem element's attributes with its Version child's
        /// text. nodeMain must be an element, because Attributes is null for other node types.
        /// </summary>
        void addDescriptionToolTipAndUpdateDisplayName(XmlNode nodeMain, XmlNode nodeValue, System.Windows.Controls.TextBlock tb)
        {
            XmlAttribute attr = nodeMain.Attributes["Description"];
            if (attr != null)
            {
                string strDescription = attr.Value;
                if (strDescription != string.Empty)
                {
                    tb.ToolTip = strDescription;
                }
            }

            attr = nodeMain.Attributes["DisplayName"];
            if (attr != null)
            {
                string strDisplayName = attr.Value;
                if (strDisplayName != string.Empty)
                {
                    tb.Text = strDisplayName + ": " + nodeValue.InnerXml;
                }
            }
        }

        /// <summary>
        /// Builds the fixed Versions panel: the OS version, the file transfer client version, then
        /// one line per Subsystems child that has a Version, either as a direct child or inside
        /// Info. Inside Info only the first Version is used, while every direct Version child gets
        /// a line. Its header uses the same file icon as the window.
        /// </summary>
        private void MakeVersionsExpander()
        {
            // holds the clickable title and the info
            StackPanel sp = new StackPanel();

            // add new columns to the grid, until we have enough
            if (this.gridCol >= this.myGrid.ColumnDefinitions.Count)
            {
                ColumnDefinition cd = new ColumnDefinition();
                cd.Width = new System.Windows.GridLength(350);
                this.myGrid.ColumnDefinitions.Add(cd);
            }

            Grid.SetRow(sp, gridRow);
            Grid.SetColumn(sp, gridCol);

            sp.Background = new SolidColorBrush(Color.FromArgb(0xFF, 0x6D, 0x8C, 0xDE));
            sp.Margin = this.thicknessStackPanel;

            Border bdrMaintainColors = new Border();
            bdrMaintainColors.Background = new SolidColorBrush(Color.FromArgb(0xFF, 0xD7, 0xDE, 0xF8));
            bdrMaintainColors.BorderBrush = this.brushExpanderBorder;
            bdrMaintainColors.BorderThickness = new Thickness(2.0);

            Expander expander = new Expander();
            bdrMaintainColors.Child = expander;

            // holds the icon and the header text for the expander title
            System.Windows.Controls.Primitives.BulletDecorator bullet =
                new System.Windows.Controls.Primitives.BulletDecorator();
            Image img = new Image();
            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            bi.UriSource = new Uri("file:" + serverPath + "\\Icons\\Software~ALL~ALL~Off.ico");
            bi.EndInit();
            img.Source = bi;
            img.Width = 32;
            bullet.Bullet = img;

            // the clickable title text with bullet icon
            TextBlock tb = new TextBlock();
            tb.Text = "Versions";
            tb.FontWeight = System.Windows.FontWeights.Bold;
            tb.Margin = new Thickness(20, 0, 0, 0);
            tb.Foreground = Brushes.DarkSlateBlue;
            bullet.Child = tb;

            expander.Header = bullet;  // present the icon and title to parent

            // the stackpanel that holds the info
            StackPanel spDetail = new StackPanel();
            // These two lines come from subsystems in subsystemsMasked, so they only appear here
            // and in the per-subsystem version list below.
            XmlNode nodeValue = dom.SelectSingleNode("//SS_Client/Subsystems/System/Info/OS_Version");

            TextBlock tbDetail;
            if (nodeValue != null)
            {
                tbDetail = new TextBlock();
                tbDetail.Text = "System: " + nodeValue.InnerXml;
                addDescriptionToolTipAndUpdateDisplayName(nodeValue, nodeValue, tbDetail);
                spDetail.Children.Add(tbDetail);
            }

            nodeValue = dom.SelectSingleNode("//SS_Client/Subsystems/SSFileTransfer/Info/Multicast_Client_Version");
            if (nodeValue != null)
            {
                tbDetail = new TextBlock();
                tbDetail.Text = "File Transfer Client: " + nodeValue.InnerXml;
                addDescriptionToolTipAndUpdateDisplayName(nodeValue, nodeValue, tbDetail);
                spDetail.Children.Add(tbDetail);
            }

            // show subsystem versions
            XmlNode subsystemNodes = dom.SelectSingleNode("//SS_Client/Subsystems");
            // Enumerates every child of Subsystems, masked or not, so masked subsystems such as
            // SS_Ref_Client still contribute their version line.
            foreach (XmlNode subsystemNode in subsystemNodes)
            {
                foreach (XmlNode node in subsystemNode)
                {
                    // is it an info node?
                    if (node.Name == "Info")
                    {
                        foreach (XmlNode nodeInfoValue in node)
                        {
                            if (nodeInfoValue.Name == "Version")
                            {
                                tbDetail = new TextBlock();
                                // Underscores in subsystem names become spaces, so SS_Ref_Client
                                // is labelled "SS Ref Client". A DisplayName attribute on the
                                // subsystem element, not on the Version element, overrides that
                                // label.
                                tbDetail.Text = subsystemNode.Name.Replace('_', ' ') + ": " + nodeInfoValue.InnerText;
                                addDescriptionToolTipAndUpdateDisplayName(subsystemNode, nodeInfoValue, tbDetail);

                                spDetail.Children.Add(tbDetail);
                                // Stops after the first Version inside this Info. The continue
                                // below then moves on to the subsystem's next child.
                                break;
                            }
                        }
                        continue;
                    }

                    if (node.Name == "Version")
                    {
                        tbDetail = new TextBlock();
                        tbDetail.Text = subsystemNode.Name.Replace('_', ' ') + ": " + node.InnerText;
                        addDescriptionToolTipAndUpdateDisplayName(subsystemNode, node, tbDetail);

                        spDetail.Children.Add(tbDetail);
                    }
                }
            }

            {
                ScrollViewer scroll = new ScrollViewer();
                scroll.Content = spDetail;
                scroll.Height = 170;
                expander.Content = scroll;
                scroll.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

                expander.Width = 325;
                expander.Background = new SolidColorBrush(Color.FromArgb(0x01, 0xD7, 0xDE, 0xF8));
                expander.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                expander.IsExpanded = true;

                // add to stackpanel, add stackpanel to grid
                sp.Children.Add(bdrMaintainColors);
                this.myGrid.Children.Add(sp);
            }
        }

        /// <summary>
        /// Key for the known-device attribute lookup: SHA-1 over the bytes of type + family +
        /// model, written as 40 uppercase hex digits (20 bytes, two digits each through "X2"). The
        /// wildcard retries in retrieveAssetMessage pass "*" for family and model, and those are
        /// hashed the same way.
        /// </summary>
        private string computeHashString(string type, string family, string model)
        {
            SHA1Managed sha = new SHA1Managed();
            sha.Initialize();
            // UnicodeEncoding with no arguments is UTF-16 little-endian, so "AB*" hashes as 6
            // bytes. A different encoding would change every hash and stop matches.
            UnicodeEncoding enc = new UnicodeEncoding();

            // Combine the input strings
            string stringInput = type + family + model;

            // Convert into bytes and compute hash
            Byte[] bytesInput = enc.GetBytes(stringInput);
            Byte[] hash = sha.ComputeHash(bytesInput);

            // Construct hash string by concatonating each byte
            StringBuilder builder = new StringBuilder();
            // Each byte becomes exactly two hex digits with leading zeros kept, so 0x0A gives "0A"
            // and the string length is always 40.
            foreach (Byte b in hash)
            {
                builder.Append(b.ToString("X2"));
            }

            return builder.ToString();
        }

        /// <summary>
        /// Returns RootPath from the software store key in HKLM, or null when the key or the value
        /// is missing. Callers concatenate the result straight into icon paths.
        /// </summary>
        private string getServerPath()
        {
            string path = null;
            RegistryKey key;

            if (path == null)
            {
                key = Registry.LocalMachine.OpenSubKey(REGISTRY_SOFTWARE_STORE_KEY);
                if (key != null)
                {
                    path = (string)key.GetValue("RootPath");
                    key.Close();
                }
            }

            return path;
        }

        /// <summary>
        /// Maps a state code to a file URI for the matching icon: 1 is off, 2 blink, 3 on, 4 busy.
        /// Any other value, including 0 and 5, gets the disconnected icon. The "file:" prefix forms
        /// the URI that BitmapImage loads the icon path from.
        /// </summary>
        private string getIconPath(int state)
        {
            switch (state)
            {
                case (1):
                    return "file:" + this.iconOff;

                case (2):
                    return "file:" + this.iconBlink;

                case (3):
                    return "file:" + this.iconOn;

                case (4):
                    return "file:" + this.iconBusy;

                // Catch-all for codes outside 1 to 4, so a new state value still gets an icon.
                default:
                    return "file:" + this.iconDisc;
            }
        }

        #endregion

        #region Retrieve Asset prop Info

        /// <summary>
        /// Gets everything the viewer knows about the device from two COM classes, each created
        /// from its ProgID and called by name through InvokeMember. First come the asset XML,
        /// identity strings and state for queueName, then the icon paths from the known-device
        /// table. Any exception shows a message and sets rawAssetMessageXml to null, which the
        /// caller treats as failure. Both COM objects are disposed in finally either way.
        /// </summary>
        private void retrieveAssetMessage(string queueName)
        {
            object iqServ = null;
            object oidToDevice = null;

            try
            {
                // Using early binding is far too problematic, so use dynamic dispatch
                Type t = Type.GetTypeFromProgID("IntermecNetworkInfoServer.NetworkDevice", true);
                // GetTypeFromProgID above was called with throwOnError true, so an unregistered
                // ProgID throws into the catch instead of leaving t null.
                iqServ = ComHelpers.CreateRemoteInstance(t.GUID, "");

                // Every call below passes the same queue name. Each result is cast directly, so a
                // null or differently typed return either yields null or throws into the catch.
                this.rawAssetMessageXml =
                    (string)t.InvokeMember("GetAssetMessageByQueueName",
                                                BindingFlags.InvokeMethod,
                                                null,
                                                iqServ,
                                                new object[] { queueName });

                // retrieve the known values: type, family, model, queue, core
                this.strType =
                   (string)t.InvokeMember("GetUidTypeByQueueName",
                                               BindingFlags.InvokeMethod,
                                               null,
                                               iqServ,
                                               new object[] { queueName });

                this.strFamily =
                    (string)t.InvokeMember("GetUidFamilyByQueueName",
                                                BindingFlags.InvokeMethod,
                                                null,
                                                iqServ,
                                                new object[] { queueName });

                this.strModel =
                    (string)t.InvokeMember("GetUidModelByQueueName",
                                                BindingFlags.InvokeMethod,
                                                null,
                                                iqServ,
                                                new object[] { queueName });

                this.strCoreName =
                    (string)t.InvokeMember("GetCoreNameFromQueueName",
                        BindingFlags.InvokeMethod,
                        null,
                        iqServ,
                        new object[] { queueName });

                this.strClientName =
                    (string)t.InvokeMember("GetClientNameFromQueueName",
                        BindingFlags.InvokeMethod,
                        null,
                        iqServ,
                        new object[] { queueName });

                this.strName =
                    (string)t.InvokeMember("GetNameByQueueName",
                        BindingFlags.InvokeMethod,
                        null,
                        iqServ,
                        new object[] { queueName });

                // The state is unboxed straight to int, so the COM method has to return a 32-bit
                // integer; any other boxed type throws InvalidCastException.
                this.statVal =
                    (int)t.InvokeMember("GetStateByQueueName",
                        BindingFlags.InvokeMethod,
                        null,
                        iqServ,
                        new object[] { queueName });

                // A state of 5 disables extended info unless the viewer is debugging; getIconPath
                // shows state 5 with the disconnected icon.
                if (this.statVal == 5 && !amDebugging)
                {
                    this.getExtendedInfoItem.IsEnabled = false;
                }

                // Construct appropriate hash

                string strHash = computeHashString(strType, strFamily, strModel);

                // A second COM class answers the icon lookup. It is created only after the first
                // object's calls succeed, which is why finally null-checks each object on its own.
                t = Type.GetTypeFromProgID("IntermecNetworkInfoServer.OidToDeviceType", true);
                oidToDevice = ComHelpers.CreateRemoteInstance(t.GUID, "");
                string val = null;

                // invoke get known device attributes
                object[] propVals = new object[11];

                // try type, family and model first
                propVals[0] = strHash;
                // propVals has eleven slots. Slot 0 carries the hash in, and the call fills the
                // others by reference; InvokeMember writes by-ref results back into the same
                // array. Slot 1 holds the match result, with "Unknown" meaning no match, and slots
                // 4, 5, 6, 7 and 10 hold the on, blink, off, disconnected and busy icon paths.
                t.InvokeMember("GetKnownDeviceAttributesByTfm2", BindingFlags.InvokeMethod, null, oidToDevice, propVals);
                val = (string)propVals[1];

                // If no match, try with family and * for model
                if (val == "Unknown")
                {
                    // The lookup falls back from type+family+model to type+family+"*" and then to
                    // type+"*"+"*". The same array is reused, so each retry overwrites the
                    // previous outputs.
                    strHash = computeHashString(strType, strFamily, "*");
                    propVals[0] = strHash;
                    t.InvokeMember("GetKnownDeviceAttributesByTfm2", BindingFlags.InvokeMethod, null, oidToDevice, propVals);
                    val = (string)propVals[1];
                }

                // If still no match, try with type and * for family and model
                if (val == "Unknown")
                {
                    strHash = computeHashString(strType, "*", "*");
                    propVals[0] = strHash;
                    t.InvokeMember("GetKnownDeviceAttributesByTfm2", BindingFlags.InvokeMethod, null, oidToDevice, propVals);
                    val = (string)propVals[1];
                }

                // When no level matches, all five icons are the generic ALL~ALL~ALL files under
                // serverPath\Icons.
                if (val == "Unknown")
                {
                    this.iconOff = serverPath + "\\Icons\\ALL~ALL~ALL~OFF.ico";
                    this.iconBlink = serverPath + "\\Icons\\ALL~ALL~ALL~BLINK.ico";
                    this.iconOn = serverPath + "\\Icons\\ALL~ALL~ALL~ON.ico";
                    this.iconBusy = serverPath + "\\Icons\\ALL~ALL~ALL~BUSY.ico";
                    this.iconDisc = serverPath + "\\Icons\\ALL~ALL~ALL~OFFLINE.ico";
                }
                else
                {
                    // Each path from the table is used as it is when that file exists. Otherwise
                    // it is tried relative to serverPath\Icons, and failing that it is replaced by
                    // the generic file for that state. For example, "X~OFF.ico" becomes
                    // serverPath\Icons\X~OFF.ico when only that file exists.
                    this.iconOn = (string)propVals[4];
                    this.iconBlink = (string)propVals[5];
                    this.iconOff = (string)propVals[6];
                    this.iconDisc = (string)propVals[7];
                    this.iconBusy = (string)propVals[10];

                    // if it's not an absolute path, add server path to front of icon path
                    if (File.Exists(this.iconOff) == false && File.Exists(serverPath + "\\Icons\\" + this.iconOff))
                    {
                        this.iconOff = serverPath + "\\Icons\\" + this.iconOff;
                    }

                    // ensure there are icon paths
                    if (File.Exists(this.iconOff) == false)
                    {
                        // A null or empty entry from the table also ends here. File.Exists returns
                        // false for null and for a directory, so the "\Icons\" prefix alone never
                        // passes the check.
                        this.iconOff = serverPath + "\\Icons\\ALL~ALL~ALL~OFF.ico";
                    }

                    if (File.Exists(this.iconBlink) == false && File.Exists(serverPath + "\\Icons\\" + this.iconBlink))
                    {
                        this.iconBlink = serverPath + "\\Icons\\" + this.iconBlink;
                    }

                    if (File.Exists(this.iconBlink) == false)
                    {
                        this.iconBlink = serverPath + "\\Icons\\ALL~ALL~ALL~BLINK.ico";
                    }

                    if (File.Exists(this.iconOn) == false && File.Exists(serverPath + "\\Icons\\" + this.iconOn))
                    {
                        this.iconOn = serverPath + "\\Icons\\" + this.iconOn;
                    }

                    if (File.Exists(this.iconOn) == false)
                    {
                        this.iconOn = serverPath + "\\Icons\\ALL~ALL~ALL~ON.ico";
                    }

                    if (File.Exists(this.iconBusy) == false && File.Exists(serverPath + "\\Icons\\" + this.iconBusy))
                    {
                        this.iconBusy = serverPath + "\\Icons\\" + this.iconBusy;
                    }

                    if (File.Exists(this.iconBusy) == false)
                    {
                        this.iconBusy = serverPath + "\\Icons\\ALL~ALL~ALL~BUSY.ico";
                    }

                    if (File.Exists(this.iconDisc) == false && File.Exists(serverPath + "\\Icons\\" + this.iconDisc))
                    {
                        this.iconDisc = serverPath + "\\Icons\\" + this.iconDisc;
                    }

                    if (File.Exists(this.iconDisc) == false)
                    {
                        this.iconDisc = serverPath + "\\Icons\\ALL~ALL~ALL~OFFLINE.ico";
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, from ProgID lookup to the icon calls, is reported here. Clearing
                // rawAssetMessageXml makes the caller shut down.
                MessageBox.Show("Exception in retrieveAssetMessage: " + e.ToString());
                this.rawAssetMessageXml = null;
            }
            finally
            {
                // Both objects are disposed whether the calls succeeded or failed. The separate
                // null checks cover a failure that happened before the second object was created.
                if (iqServ != null)
                {
                    ((IDisposable)iqServ).Dispose();
                }

                if (oidToDevice != null)
                {
                    ((IDisposable)oidToDevice).Dispose();
                }

                iqServ = null;
                oidToDevice = null;
            }
        }

        #endregion

        #region Xml Transformation
        /// <summary>
        /// Builds one panel for a section node and returns whether it was added. When no child
        /// yields a line, nothing is added to the grid, and callers advance index only on true.
        /// Names starting with "attached" go to MakeAttachedDeviceExpander instead. Storage,
        /// Memory, GPS and names starting with Battery get an icon in the header;
        /// ProcessBatteryInfo later searches for the Battery header.
        /// </summary>
        bool MakeExpander(XmlNode node)
        {
            // ToLower before StartsWith means Attached, ATTACHED and attached all take this path.
            if (node.Name.ToLower().StartsWith("attached"))
            {
                return MakeAttachedDeviceExpander(node);
            }

            // stackpanel holding the clickable title and the info
            TextBlock tbDetail = null;
            // The margin is assigned again below, after the cell is set; both assignments use the
            // same shared Thickness.
            StackPanel stackpanel = new StackPanel();
            stackpanel.Margin = this.thicknessStackPanel;

            // add new columns to the grid, until we have enough
            ColumnDefinition cd = null;
            // Like the fixed panels, this adds at most one column, enough because callers advance
            // gridCol by at most one.
            if (this.gridCol >= this.myGrid.ColumnDefinitions.Count)
            {
                cd = new ColumnDefinition();
                cd.Width = new System.Windows.GridLength(350);
                this.myGrid.ColumnDefinitions.Add(cd);
            }

            Grid.SetRow(stackpanel, gridRow);
            Grid.SetColumn(stackpanel, gridCol);

            stackpanel.Background = new SolidColorBrush(Color.FromArgb(0xFF, 0x6D, 0x8C, 0xDE));
            stackpanel.Margin = this.thicknessStackPanel;

            Border bdrMaintainColors = new Border();
            bdrMaintainColors.Background = new SolidColorBrush(Color.FromArgb(0xFF, 0xD7, 0xDE, 0xF8));
            bdrMaintainColors.BorderBrush = this.brushExpanderBorder;
            bdrMaintainColors.BorderThickness = new Thickness(2.0);

            // the whole widget, a clickable title w/bullet, followed by a info stackpanel
            Expander expander = new Expander();
            // Generic panels get a small inner margin that the fixed Device and Versions panels
            // lack.
            expander.Margin = new Thickness(3);
            bdrMaintainColors.Child = expander;

            // create the icons for various expanders
            System.Windows.Controls.Primitives.BulletDecorator bullet = null;
            // Only these names get an icon; every other section gets a text-only header.
            if (node.Name == "Storage")
            {
                bullet = new System.Windows.Controls.Primitives.BulletDecorator();

                Image imgHardDisk = new Image();
                BitmapImage biHardDisk = new BitmapImage();
                biHardDisk.BeginInit();
                // Pack URIs load images compiled into the application's own resources rather than
                // files under serverPath.
                biHardDisk.UriSource = new Uri("pack://application:,,/Images/drive-harddisk.png");
                biHardDisk.EndInit();

                imgHardDisk.Source = biHardDisk;
                imgHardDisk.Width = 32;
                bullet.Bullet = imgHardDisk;
            }

            // StartsWith, so a node named Battery and one named, for example, Battery2 both get
            // the battery icon; Storage, Memory and GPS must match exactly.
            if (node.Name.StartsWith("Battery"))
            {
                bullet = new System.Windows.Controls.Primitives.BulletDecorator();

                Image img = new Image();
                BitmapImage bi = new BitmapImage();
                bi.BeginInit();
                bi.UriSource = new Uri("pack://application:,,/Images/battery.png");
                bi.EndInit();

                img.Source = bi;
                img.Width = 32;
                bullet.Bullet = img;
            }

            if (node.Name == "Memory")
            {
                bullet = new System.Windows.Controls.Primitives.BulletDecorator();

                Image imgRam = new Image();
                BitmapImage bi = new BitmapImage();
                bi.BeginInit();
                bi.UriSource = new Uri("pack://application:,,/Images/memory.png");
                bi.EndInit();

                imgRam.Source = bi;
                imgRam.Width = 32;
                bullet.Bullet = imgRam;
            }

            if (node.Name == "GPS")
            {
                bullet = new System.Windows.Controls.Primitives.BulletDecorator();

                Image imgGps = new Image();
                BitmapImage bi = new BitmapImage();
                bi.BeginInit();
                bi.UriSource = new Uri("pack://application:,,/Images/GPS_3DFix_v1.ico");
                bi.EndInit();

                imgGps.Source = bi;
                imgGps.Width = 32;
                bullet.Bullet = imgGps;
            }

            // the clickable title text with bullet icon
            TextBlock tb = new TextBlock();
            tb.Text = node.Name;
            tb.FontWeight = System.Windows.FontWeights.Bold;
            tb.Margin = new Thickness(20, 0, 0, 0);
            tb.Foreground = Brushes.DarkSlateBlue;
            // Without an icon the header is the bare TextBlock. ProcessWLANInfo handles both
            // header shapes when it searches, while ProcessBatteryInfo looks only at headers with
            // an icon.
            if (bullet != null)
            {
                bullet.Child = tb;

                // present the icon and title to parent
                expander.Header = bullet;
            }
            else
            {
                expander.Header = tb;
            }

            // The stackpanel that holds the variable xml info
            StackPanel spDetail = new StackPanel();
            // A node with no children produces no lines, and the method returns false below.
            if (node.HasChildNodes)
            {
                // Each child of node is one candidate entry. An Info child is replaced by its
                // first child for the checks below, but the value loop still walks the children of
                // the original child, so <Info><A>1</A><B>2</B></Info> lists both A and B.
                foreach (XmlNode child in node.ChildNodes)
                {
                    XmlNode nodePossibleValue = child;

                    // Applies only when the node itself is Identity, hiding values already known
                    // from the window title or the Device panel.
                    if (node.Name == "Identity" && identityMasked.Contains(nodePossibleValue.Name))
                    {
                        continue;
                    }

                    // Descends one level into Info. An empty Info has no first child, gives null,
                    // and is skipped by the next check.
                    if (nodePossibleValue.Name == "Info")
                    {
                        // move down to children?
                        nodePossibleValue = nodePossibleValue.FirstChild;
                    }

                    // don't show version info here
                    if (nodePossibleValue == null || nodePossibleValue.Name == "Version")
                    {
                        continue;
                    }

                    // For a simple element such as <Temp>40</Temp>, the loop's only item is the
                    // text node "40", labelled with nodePossibleValue's name. For a container,
                    // each child element becomes its own line, labelled with its own name or
                    // DisplayName.
                    if (nodePossibleValue.HasChildNodes)
                    {
                        foreach (XmlNode valuenode in child.ChildNodes)
                        {
                            string strDisplayName = null;
                            string strDescription = null;

                            // if not a container node, follow process
                            if (!string.IsNullOrEmpty(valuenode.InnerText))
                            {
                                // An empty InnerText means there is nothing to show, so such items
                                // produce no line and are not counted.
                                XmlAttribute attrDoNotShow = null;
                                XmlAttribute attrDescription = null;
                                XmlAttribute attrDisplayName = null;
                                XmlAttribute attrType = null;
                                string strType = null;

                                // Text nodes have null Attributes, so only element items can carry
                                // DoNotShow, Description, DisplayName or Type.
                                if (valuenode.Attributes != null)
                                {
                                    // skip the node if there's a DoNotShow attribute
                                    attrDoNotShow = valuenode.Attributes["DoNotShow"];
                                    if (attrDoNotShow != null)
                                    {
                                        continue;
                                    }

                                    attrDescription = valuenode.Attributes["Description"];
                                    if (attrDescription != null)
                                    {
                                        strDescription = attrDescription.Value;
                                    }

                                    attrDisplayName = valuenode.Attributes["DisplayName"];
                                    if (attrDisplayName != null)
                                    {
                                        strDisplayName = attrDisplayName.Value;
                                    }

                                    attrType = valuenode.Attributes["Type"];
                                    if (attrType != null)
                                    {
                                        strType = attrType.Value;
                                    }
                                }

                                // add text, set wordwrap
                                tbDetail = new TextBlock();

                                // The label falls back to a name with underscores turned into
                                // spaces: the parent's name for a text item, or the item's own
                                // name for an element.
                                if (strDisplayName == null)
                                {
                                    // Text items take the name of the element that holds them,
                                    // since a text node's own Name is "#text".
                                    if (valuenode.NodeType != XmlNodeType.Element)
                                    {
                                        // text node
                                        strDisplayName = nodePossibleValue.Name.Replace('_', ' ');
                                    }
                                    else
                                    {
                                        // element node
                                        strDisplayName = valuenode.Name.Replace('_', ' ');
                                    }
                                }

                                // A Ready-to-Work State value that parses as an integer is shown
                                // as a 32-pixel state icon instead of text, using the same mapping
                                // as the Device header.
                                int currentState;
                                if (node.Name == "Ready-to-Work" && (strDisplayName == "State") &&
                                    Int32.TryParse(valuenode.InnerText, out currentState))
                                {
                                    // show the state as an icon
                                    Image imgStatus = new Image();
                                    imgStatus.Width = 32;

                                    BitmapImage bi = new BitmapImage();
                                    bi.BeginInit();
                                    bi.UriSource = new Uri(getIconPath(currentState));
                                    bi.EndInit();

                                    imgStatus.Source = bi;

                                    spDetail.Children.Add(imgStatus);
                                }
                                else
                                {
                                    // Labels ending in " Load" or " Remaining" are forced to
                                    // percent, except Storage Remaining and Memory Remaining. Any
                                    // other label can opt in with a Type attribute of "percent",
                                    // compared case-insensitively.
                                    if (strDisplayName.EndsWith(" Load") || strDisplayName.EndsWith(" Remaining"))
                                    {
                                        if (strDisplayName != "Storage Remaining" && strDisplayName != "Memory Remaining")
                                        {
                                            strType = "percent";
                                        }
                                    }

                                    // A percent value that parses as an integer shows as "Label:
                                    // 42%" plus a 0 to 100 bar. A value that does not parse falls
                                    // through to the plain-text branches below.
                                    int progressVal = 0;
                                    if (strType != null && strType.ToLower() == "percent" &&
                                        Int32.TryParse(valuenode.InnerText, out progressVal))
                                    {
                                        tbDetail.Text = strDisplayName + ": " + progressVal + "%";
                                        tbDetail.TextWrapping = TextWrapping.Wrap;
                                        if (strDescription != null)
                                        {
                                            tbDetail.ToolTip = strDescription;
                                        }
                                        spDetail.Children.Add(tbDetail);

                                        System.Windows.Controls.ProgressBar progressBar = new ProgressBar();
                                        progressBar.Minimum = 0;
                                        progressBar.Maximum = 100;
                                        progressBar.Height = 10;
                                        // A value of 0 is drawn as 1 so that a sliver of the bar
                                        // is visible; the text above still says 0%.
                                        if (progressVal == 0)
                                        {
                                            // make one pixel of progress bar visible
                                            progressVal = 1;
                                        }
                                        progressBar.Value = progressVal;

                                        // A gradient from cyan to blue at 315 degrees is built for
                                        // each bar, because every bar gets its own brush.
                                        LinearGradientBrush brushGlass = new LinearGradientBrush(
                                            Color.FromArgb(0xFF, 0x00, 0xFF, 0xFF),
                                            Color.FromArgb(0xFF, 0x00, 0x00, 0xFF),
                                            315);

                                        progressBar.Foreground = brushGlass;

                                        if (strDescription != null)
                                        {
                                            progressBar.ToolTip = strDescription;
                                        }

                                        spDetail.Children.Add(progressBar);
                                    }
                                    else if (strDisplayName.EndsWith("Usage minutes"))
                                    {
                                        string strMinutesUsage = valuenode.InnerText;
                                        Int32 intMinutesUsage = 0;
                                        if (Int32.TryParse(strMinutesUsage, out intMinutesUsage))
                                        {
                                            // Minutes become days rounded to two places: 4000 /
                                            // 1440 = 2.777…, shown as "Usage days: 2.78". The
                                            // label is fixed, so a DisplayName is dropped on this
                                            // path.
                                            double dblDays = Math.Round(1.0 * intMinutesUsage / 1440.0, 2);
                                            tbDetail.Text = "Usage days: " + dblDays;
                                        }
                                        else
                                        {
                                            tbDetail.Text = strDisplayName + ": " + valuenode.InnerText;
                                        }
                                        tbDetail.TextWrapping = TextWrapping.Wrap;
                                        if (strDescription != null)
                                        {
                                            tbDetail.ToolTip = strDescription;
                                        }
                                        spDetail.Children.Add(tbDetail);
                                    }
                                    else if (strDisplayName.EndsWith("(bytes)"))
                                    {
                                        string strBytes = valuenode.InnerText;
                                        int intBytes = 0;
                                        if (Int32.TryParse(strBytes, out intBytes))
                                        {
                                            // Integer division truncates to whole kilobytes, so
                                            // 5000 bytes shows as 4 under a label ending
                                            // "(kilobytes)". Values above Int32.MaxValue fail
                                            // TryParse and are shown unchanged, in bytes.
                                            int intKbytes = intBytes / 1024;
                                            tbDetail.Text = strDisplayName.Replace("(bytes)", "(kilobytes)") + ": " + intKbytes;
                                        }
                                        else
                                        {
                                            tbDetail.Text = strDisplayName + ": " + valuenode.InnerText;
                                        }
                                        tbDetail.TextWrapping = TextWrapping.Wrap;
                                        if (strDescription != null)
                                        {
                                            tbDetail.ToolTip = strDescription;
                                        }
                                        spDetail.Children.Add(tbDetail);
                                    }
                                    else if (strDisplayName == "Ephemeris Status")
                                    {
                                        // Codes 0, 1 and 2 are turned into words; any other value
                                        // is shown as received.
                                        if (valuenode.InnerText == "0")
                                        {
                                            tbDetail.Text = strDisplayName + ": not being used";
                                        }
                                        else if (valuenode.InnerText == "1")
                                        {
                                            tbDetail.Text = strDisplayName + ": file current";
                                        }
                                        else if (valuenode.InnerText == "2")
                                        {
                                            tbDetail.Text = strDisplayName + ": file out of date";
                                        }
                                        else
                                        {
                                            tbDetail.Text = strDisplayName + ": " + valuenode.InnerText;
                                        }
                                        tbDetail.TextWrapping = TextWrapping.Wrap;
                                        if (strDescription != null)
                                        {
                                            tbDetail.ToolTip = strDescription;
                                        }
                                        spDetail.Children.Add(tbDetail);
                                    }
                                    else
                                    {
                                        tbDetail.Text = strDisplayName + ": " + valuenode.InnerText;
                                        tbDetail.TextWrapping = TextWrapping.Wrap;
                                        if (strDescription != null)
                                        {
                                            tbDetail.ToolTip = strDescription;
                                        }
                                        spDetail.Children.Add(tbDetail);
                                    }
                                }
                            }
                        }
                        continue;
                    }

                    // Reached when the entry has no child nodes of its own but still carries text.
                    // It is shown under its own name with underscores turned into spaces, without
                    // the percent, minutes or bytes handling above.
                    if (!string.IsNullOrEmpty(nodePossibleValue.InnerText))
                    {
                        // this isn't an element node with elements below it
                        XmlAttributeCollection attrs = nodePossibleValue.Attributes;

                        // skip the node if there's a DoNotShow attributue
                        XmlAttribute attrDoNotShow = attrs["DoNotShow"];
                        if (attrDoNotShow != null)
                        {
                            continue;
                        }

                        XmlAttribute attrDescription = attrs["Description"];
                        string strDescription = null;
                        if (attrDescription != null)
                        {
                            strDescription = attrDescription.Value;
                        }

                        // add text, set wordwrap
                        tbDetail = new TextBlock();
                        tbDetail.Text = nodePossibleValue.Name.Replace('_', ' ') + ": " + nodePossibleValue.InnerText;
                        tbDetail.TextWrapping = TextWrapping.Wrap;
                        if (strDescription != null)
                        {
                            tbDetail.ToolTip = strDescription;
                        }
                        spDetail.Children.Add(tbDetail);
                    }
                }
            }

            // When there is nothing to display the built controls are dropped, and false tells the
            // caller not to advance index.
            if (spDetail.Children.Count == 0)
            {
                return false;
            }

            {
                ScrollViewer scroll = new ScrollViewer();
                scroll.Content = spDetail;
                scroll.Height = 170;
                scroll.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

                expander.Content = scroll;

                expander.Width = 325;
                expander.Background = new SolidColorBrush(Color.FromArgb(0x01, 0xD7, 0xDE, 0xF8));
                expander.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                // Generic panels also stretch their content vertically, which the fixed Device and
                // Versions panels do not set.
                expander.VerticalContentAlignment = VerticalAlignment.Stretch;
                expander.IsExpanded = true;

                // add to stackpanel, add stackpanel to grid
                stackpanel.Children.Add(bdrMaintainColors);
                this.myGrid.Children.Add(stackpanel);
            }

            return true;
        }

        /// <summary>
        /// Builds a panel for a node whose name starts with "attached", flattening any depth of
        /// nesting. investigateAttachedDeviceNode collects the direct children of node as section
        /// headers and every element that holds a single text node as a value, in document order.
        /// For
        /// &lt;AttachedX&gt;&lt;Scanner&gt;&lt;Model&gt;A&lt;/Model&gt;&lt;/Scanner&gt;&lt;/AttachedX&gt;
        /// the lines are "Scanner" and "Model: A". It returns false, adding nothing, when no lines
        /// result.
        /// </summary>
        bool MakeAttachedDeviceExpander(XmlNode node)
        {
            // stackpanel holding the clickable title and the info
            TextBlock tbDetail = null;
            StackPanel stackpanel = new StackPanel();
            stackpanel.Margin = this.thicknessStackPanel;

            // add new columns to the grid, until we have enough
            ColumnDefinition cd = null;
            if (this.gridCol >= this.myGrid.ColumnDefinitions.Count)
            {
                cd = new ColumnDefinition();
                cd.Width = new System.Windows.GridLength(350);
                this.myGrid.ColumnDefinitions.Add(cd);
            }

            Grid.SetRow(stackpanel, gridRow);
            Grid.SetColumn(stackpanel, gridCol);

            stackpanel.Background = new SolidColorBrush(Color.FromArgb(0xFF, 0x6D, 0x8C, 0xDE));
            stackpanel.Margin = this.thicknessStackPanel;

            Border bdrMaintainColors = new Border();
            bdrMaintainColors.Background = new SolidColorBrush(Color.FromArgb(0xFF, 0xD7, 0xDE, 0xF8));
            bdrMaintainColors.BorderBrush = this.brushExpanderBorder;
            bdrMaintainColors.BorderThickness = new Thickness(2.0);

            // the whole widget, a clickable title w/bullet, followed by a info stackpanel
            Expander expander = new Expander();
            expander.Margin = new Thickness(3);
            bdrMaintainColors.Child = expander;

            // the clickable title text with bullet icon
            TextBlock tb = new TextBlock();
            tb.Text = node.Name;
            tb.FontWeight = System.Windows.FontWeights.Bold;
            tb.Margin = new Thickness(20, 0, 0, 0);
            tb.Foreground = Brushes.DarkSlateBlue;
            expander.Header = tb;

            // The stackpanel that holds the variable xml info
            StackPanel spDetail = new StackPanel();
            // Child-less attached nodes get no lines and so no panel.
            if (node.HasChildNodes)
            {
                // need special handling to prevent duplicate values from showing
                List<XmlNode> listNodesWithInfo = new List<XmlNode>();

                // The walk keeps each node only once. A direct child that is itself a single-text
                // element is therefore listed once, as a header, so only its name is shown.
                investigateAttachedDeviceNode(node, listNodesWithInfo, node);

                // Nodes whose parent is the attached root are section headers; every other node in
                // the list is a value element.
                foreach (XmlNode child in listNodesWithInfo)
                {
                    // if parent is attached node, it needs custom handling
                    if (child.ParentNode == node)
                    {
                        // need a separator?
                        if (spDetail.Children.Count > 0)
                        {
                            // An empty line separates sections. It is skipped before the first
                            // header, so the panel does not start with a blank line.
                            tbDetail = new TextBlock();
                            tbDetail.Text = string.Empty;
                            tbDetail.TextWrapping = TextWrapping.Wrap;
                            spDetail.Children.Add(tbDetail);
                        }

                        tbDetail = new TextBlock();
                        tbDetail.Text = child.Name;
                        tbDetail.TextWrapping = TextWrapping.Wrap;
                        spDetail.Children.Add(tbDetail);
                    }
                    else
                    {
                        // Value nodes here are the elements themselves, not their text nodes, so
                        // their DoNotShow, Description, DisplayName and Type attributes are
                        // honoured.
                        XmlNode nodePossibleValue = child;

                        string strDisplayName = null;
                        string strDescription = null;

                        // if not a container node, follow process
                        if (!string.IsNullOrEmpty(nodePossibleValue.InnerText))
                        {
                            XmlAttribute attrDoNotShow = null;
                            XmlAttribute attrDescription = null;
                            XmlAttribute attrDisplayName = null;
                            XmlAttribute attrType = null;
                            string strType = null;

                            if (nodePossibleValue.Attributes != null)
                            {
                                // skip the node if there's a DoNotShow attribute
                                attrDoNotShow = nodePossibleValue.Attributes["DoNotShow"];
                                if (attrDoNotShow != null)
                                {
                                    continue;
                                }

                                attrDescription = nodePossibleValue.Attributes["Description"];
                                if (attrDescription != null)
                                {
                                    strDescription = attrDescription.Value;
                                }

                                attrDisplayName = nodePossibleValue.Attributes["DisplayName"];
                                if (attrDisplayName != null)
                                {
                                    strDisplayName = attrDisplayName.Value;
                                }

                                attrType = nodePossibleValue.Attributes["Type"];
                                if (attrType != null)
                                {
                                    strType = attrType.Value;
                                }
                            }

                            // add text, set wordwrap
                            tbDetail = new TextBlock();

                            if (strDisplayName == null)
                            {
                                if (nodePossibleValue.NodeType != XmlNodeType.Element)
                                {
                                    // text node
                                    strDisplayName = nodePossibleValue.Name.Replace('_', ' ');
                                }
                                else
                                {
                                    // element node
                                    strDisplayName = nodePossibleValue.Name.Replace('_', ' ');
                                }
                            }

                            int currentState;
                            if (node.Name == "Ready-to-Work" && (strDisplayName == "State") &&
                                Int32.TryParse(nodePossibleValue.InnerText, out currentState))
                            {
                                // show the state as an icon
                                Image imgStatus = new Image();
                                imgStatus.Width = 32;

                                BitmapImage bi = new BitmapImage();
                                bi.BeginInit();
                                bi.UriSource = new Uri(getIconPath(currentState));
                                bi.EndInit();

                                imgStatus.Source = bi;

                                spDetail.Children.Add(imgStatus);
                            }
                            else
                            {
                                // The percent, minutes, bytes and ephemeris handling below matches
                                // MakeExpander's, so a change to one copy needs the same change in
                                // the other.
                                if (strDisplayName.EndsWith(" Load") || strDisplayName.EndsWith(" Remaining"))
                                {
                                    if (strDisplayName != "Storage Remaining" && strDisplayName != "Memory Remaining")
                                    {
                                        strType = "percent";
                                    }
                                }

                                int progressVal = 0;
                                if (strType != null && strType.ToLower() == "percent" &&
                                    Int32.TryParse(nodePossibleValue.InnerText, out progressVal))
                                {
                                    tbDetail.Text = strDisplayName + ": " + progressVal + "%";
                                    tbDetail.TextWrapping = TextWrapping.Wrap;
                                    if (strDescription != null)
                                    {
                                        tbDetail.ToolTip = strDescription;
                                    }
                                    spDetail.Children.Add(tbDetail);

                                    System.Windows.Controls.ProgressBar progressBar = new ProgressBar();
                                    progressBar.Minimum = 0;
                                    progressBar.Maximum = 100;
                                    progressBar.Height = 10;
                                    if (progressVal == 0)
                                    {
                                        // make one pixel of progress bar visible
                                        progressVal = 1;
                                    }
                                    progressBar.Value = progressVal;

                                    LinearGradientBrush brushGlass = new LinearGradientBrush(
                                        Color.FromArgb(0xFF, 0x00, 0xFF, 0xFF),
                                        Color.FromArgb(0xFF, 0x00, 0x00, 0xFF),
                                        315);

                                    progressBar.Foreground = brushGlass;

                                    if (strDescription != null)
                                    {
                                        progressBar.ToolTip = strDescription;
                                    }

                                    spDetail.Children.Add(progressBar);
                                }
                                else if (strDisplayName.EndsWith("Usage minutes"))
                                {
                                    string strMinutesUsage = nodePossibleValue.InnerText;
                                    Int32 intMinutesUsage = 0;
                                    if (Int32.TryParse(strMinutesUsage, out intMinutesUsage))
                                    {
                                        double dblDays = Math.Round(1.0 * intMinutesUsage / 1440.0, 2);
                                        tbDetail.Text = "Usage days: " + dblDays;
                                    }
                                    else
                                    {
                                        tbDetail.Text = strDisplayName + ": " + nodePossibleValue.InnerText;
                                    }
                                    tbDetail.TextWrapping = TextWrapping.Wrap;
                                    if (strDescription != null)
                                    {
                                        tbDetail.ToolTip = strDescription;
                                    }
                                    spDetail.Children.Add(tbDetail);
                                }
                                else if (strDisplayName.EndsWith("(bytes)"))
                                {
                                    string strBytes = nodePossibleValue.InnerText;
                                    int intBytes = 0;
                                    if (Int32.TryParse(strBytes, out intBytes))
                                    {
                                        int intKbytes = intBytes / 1024;
                                        tbDetail.Text = strDisplayName.Replace("(bytes)", "(kilobytes)") + ": " + intKbytes;
                                    }
                                    else
                                    {
                                        tbDetail.Text = strDisplayName + ": " + nodePossibleValue.InnerText;
                                    }
                                    tbDetail.TextWrapping = TextWrapping.Wrap;
                                    if (strDescription != null)
                                    {
                                        tbDetail.ToolTip = strDescription;
                                    }
                                    spDetail.Children.Add(tbDetail);
                                }
                                else if (strDisplayName == "Ephemeris Status")
                                {
                                    if (nodePossibleValue.InnerText == "0")
                                    {
                                        tbDetail.Text = strDisplayName + ": not being used";
                                    }
                                    else if (nodePossibleValue.InnerText == "1")
                                    {
                                        tbDetail.Text = strDisplayName + ": file current";
                                    }
                                    else if (nodePossibleValue.InnerText == "2")
                                    {
                                        tbDetail.Text = strDisplayName + ": file out of date";
                                    }
                                    else
                                    {
                                        tbDetail.Text = strDisplayName + ": " + nodePossibleValue.InnerText;
                                    }
                                    tbDetail.TextWrapping = TextWrapping.Wrap;
                                    if (strDescription != null)
                                    {
                                        tbDetail.ToolTip = strDescription;
                                    }
                                    spDetail.Children.Add(tbDetail);
                                }
                                else
                                {
                                    tbDetail.Text = strDisplayName + ": " + nodePossibleValue.InnerText;
                                    tbDetail.TextWrapping = TextWrapping.Wrap;
                                    if (strDescription != null)
                                    {
                                        tbDetail.ToolTip = strDescription;
                                    }
                                    spDetail.Children.Add(tbDetail);
                                }
                            }
                        }
                    }
                }
            }

            // Same rule as MakeExpander: an attached node that yields no lines adds no panel.
            if (spDetail.Children.Count == 0)
            {
                return false;
            }

            {
                ScrollViewer scroll = new ScrollViewer();
                scroll.Content = spDetail;
                scroll.Height = 170;
                scroll.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

                expander.Content = scroll;

                expander.Width = 325;
                expander.Background = new SolidColorBrush(Color.FromArgb(0x01, 0xD7, 0xDE, 0xF8));
                expander.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                expander.VerticalContentAlignment = VerticalAlignment.Stretch;
                expander.IsExpanded = true;

                // add to stackpanel, add stackpanel to grid
                stackpanel.Children.Add(bdrMaintainColors);
                this.myGrid.Children.Add(stackpanel);
            }

            return true;
        }

        /// <summary>
        /// Depth-first walk that appends to listNodesWithInfo. Nodes without children, including
        /// text nodes, end the walk. A direct child of rootAttachedNode is added before its
        /// descendants, so its header comes before its values. An element whose only child is a
        /// text node is added as a value and not entered. Anything else is searched recursively.
        /// The Contains checks keep duplicates out.
        /// </summary>
        void investigateAttachedDeviceNode(XmlNode nodeToInvestigate, List<XmlNode> listNodesWithInfo, XmlNode rootAttachedNode)
        {
            if (nodeToInvestigate.HasChildNodes)
            {
                // The header is added first so it lands before the values found under it, which
                // gives the display order.
                if (nodeToInvestigate.ParentNode == rootAttachedNode)
                {
                    // make sure it's not already in the list
                    if (listNodesWithInfo.Contains(nodeToInvestigate) == false)
                    {
                        listNodesWithInfo.Add(nodeToInvestigate);
                    }
                }

                // A leaf of one text child counts as a value. Elements holding both text and
                // sub-elements fall to the recursive branch, and their own text is not listed.
                if ((nodeToInvestigate.NodeType == XmlNodeType.Element &&
                    nodeToInvestigate.ChildNodes.Count == 1 &&
                    nodeToInvestigate.FirstChild.NodeType == XmlNodeType.Text))
                {
                    if (listNodesWithInfo.Contains(nodeToInvestigate) == false)
                    {
                        listNodesWithInfo.Add(nodeToInvestigate);
                    }
                }
                else
                {
                    // Recursion depth follows the XML nesting; every level passes the same root so
                    // headers are recognised at any depth.
                    foreach (XmlNode nextNode in nodeToInvestigate.ChildNodes)
                    {
                        // drill deeper
                        investigateAttachedDeviceNode(nextNode, listNodesWithInfo, rootAttachedNode);
                    }
                }
            }
        }

        /// <summary>
        /// Reduces rawAssetMessageXml to the simpler document shape that the rest of this class
        /// reads, through Parser.DoSimpleTransform, and keeps the result in simpleAssetMessageXml.
        /// </summary>
        void performSimpleTransform()
        {
            simpleAssetMessageXml = Parser.DoSimpleTransform(rawAssetMessageXml);
        }

        /// <summary>
        /// Customises dom from files under RootPath\Tools\Properties\. Every subdirectory's
        /// xmlUpdate.xml is merged first, then every transform.xsl is applied, so all attribute
        /// merges happen before any transform, and each transform sees the previous one's output.
        /// Subdirectories without these files are ignored, and the order between subdirectories is
        /// whatever Directory.GetDirectories returns.
        /// </summary>
        void updateSimpleAssetMessage()
        {
            // Check for update file
            string strPath;
            string[] arrPaths;
            RegistryKey keyRead;
            // RootPath is read here again rather than taken from serverPath, with the same key and
            // value name.
            keyRead = Registry.LocalMachine.OpenSubKey(REGISTRY_SOFTWARE_STORE_KEY);
            if (keyRead != null)
            {
                string val = (string)keyRead.GetValue("RootPath");
                keyRead.Close();
                if (val != null)
                {
                    // The subfolder is appended with no separator, so RootPath has to end with a
                    // backslash for this directory to be found.
                    val = val + @"Tools\Properties\";
                    if (Directory.Exists(val))
                    {
                        // Get each directory
                        arrPaths = Directory.GetDirectories(val);
                        // First pass: only xmlUpdate.xml files, merging attributes onto existing
                        // dom elements.
                        foreach (string strNextPath in arrPaths)
                        {
                            // Look for update file
                            strPath = strNextPath + @"\xmlUpdate.xml";
                            if (File.Exists(strPath))
                            {
                                XmlDocument domProperties = new XmlDocument();
                                // A null resolver keeps the update file from fetching external
                                // entities while it loads.
                                domProperties.XmlResolver = null;
                                domProperties.Load(strPath);

                                // add any custom nodes from xmlupdate.xml
                                XmlElement root = domProperties.DocumentElement;
                                // The root of the update file must have the same name as dom's
                                // root, because paths are matched absolutely from there.
                                processUpdateXmlNode(root);
                            }
                        }

                        // Update xml tags with values and attribute types
                        foreach (string strNextPath in arrPaths)
                        {
                            // Look for transformation file
                            strPath = strNextPath + @"\transform.xsl";
                            // Second pass: each transform.xsl replaces dom's content with its
                            // output, in directory order.
                            if (File.Exists(strPath))
                            {
                                performUpdateTransform(strPath);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies attributes from one update-file element onto the dom element at the same absolute
        /// path, overwriting same-named attributes and adding new ones, then recurses into its
        /// element children. Elements with no counterpart in dom are ignored, not created.
        /// &lt;SS_Client&gt;&lt;Identity&gt;&lt;UniqueId
        /// DisplayName="Serial"/&gt;&lt;/Identity&gt;&lt;/SS_Client&gt; maps to
        /// /SS_Client/Identity/UniqueId, and the added DisplayName then relabels that line in the
        /// Device panel.
        /// </summary>
        void processUpdateXmlNode(XmlNode node)
        {
            if (node.NodeType == XmlNodeType.Element)
            {
                // Get XPath to node
                string strXPath = getXPathForXmlNode(node);
                if (strXPath != null)
                {
                    // if exists, update values
                    XmlElement nodeMain = (XmlElement)dom.SelectSingleNode(strXPath);
                    // SelectSingleNode returns the first match, so among same-named siblings only
                    // the first receives the attributes. The path is built from an element, so a
                    // match is an element and the cast holds.
                    if (nodeMain != null)
                    {
                        XmlAttributeCollection attrs = node.Attributes;
                        // Each attribute is copied in update-file order. A same-named attribute
                        // already in dom gets its value replaced, so repeated runs give the same
                        // result.
                        foreach (XmlAttribute nextAttr in attrs)
                        {
                            string strName = nextAttr.Name;
                            XmlAttribute similarAttr = nodeMain.Attributes[strName];
                            if (similarAttr != null)
                            {
                                similarAttr.Value = nextAttr.Value;
                            }
                            else
                            {
                                nodeMain.SetAttribute(nextAttr.Name, nextAttr.Value);
                            }
                        }
                    }
                }

                XmlNodeList children = node.ChildNodes;
                // Recursion follows the update file's shape. Text and comment children reach the
                // NodeType check above and do nothing.
                foreach (XmlNode child in children)
                {
                    processUpdateXmlNode(child);
                }
            }
        }

        /// <summary>
        /// Builds an absolute path of element names from the document root down to node, with no
        /// positional predicates. Names are collected upward until the document node, then written
        /// out in reverse. For UniqueId under Identity under SS_Client the result is
        /// "/SS_Client/Identity/UniqueId".
        /// </summary>
        String getXPathForXmlNode(XmlNode node)
        {
            // create list of tags from this node back to root
            List<string> listTags = new List<string>();
            // Stops at the document node (name "#document") or at a node with no parent, so a
            // detached node still yields a path over the ancestors it has.
            for (XmlNode currentNode = node; currentNode != null && currentNode.Name != "#document"; currentNode = currentNode.ParentNode)
            {
                string strName = currentNode.Name;
                listTags.Add(strName);
            }

            // build the path from root to this node
            StringBuilder strXPath = new StringBuilder();
            // The list runs from node up to the root, so walking it backwards gives root-first
            // order.
            for (int index = listTags.Count - 1; index >= 0; index--)
            {
                strXPath.Append(@"/" + listTags[index]);
            }

            return strXPath.ToString();
        }

        /// <summary>
        /// Runs one XSLT over the current dom and loads the result back into dom. Any exception,
        /// from loading the stylesheet to reloading the output, is swallowed, so a broken
        /// stylesheet shows no message and the later panels are built from whatever dom then holds.
        /// </summary>
        void performUpdateTransform(string pathTransformFile)
        {
            try
            {
                XslCompiledTransform transform = new XslCompiledTransform();
                transform.Load(pathTransformFile);

                // Read the string we want to transform
                XmlTextReader original = new XmlTextReader(new StringReader(dom.OuterXml));
                StringBuilder strTransformedAssetMessage = new StringBuilder("");
                XmlTextWriter writer = new XmlTextWriter(new StringWriter(strTransformedAssetMessage));
                // Indentation puts whitespace text between elements. The panel builders walk
                // ChildNodes, and by XmlDocument's default handling that whitespace is not kept as
                // nodes.
                writer.Formatting = Formatting.Indented;

                // Do the transform
                transform.Transform(original, writer);

                // Write out the new xml and load it into the dom
                writer.Flush();
                // The writer is flushed and closed before the StringBuilder is read, so the
                // transformed text is complete.
                writer.Close();

                // The whole document is replaced, so nodes selected from dom before this call no
                // longer belong to it.
                dom.LoadXml(strTransformedAssetMessage.ToString());
            }
            catch (Exception) { }
        }
        #endregion

        #region Window size handling

        /// <summary>
        /// Sets the window title from Identity Type, Family and Model in the simplified XML, before
        /// update files apply. When both Type and Family are longer than two characters, the model
        /// alone is the title; otherwise the three are joined, so Type "AB", Family "C" and Model
        /// "12" give "ABC12". strName from the COM server is added after ": ". If Family or Model
        /// is missing, the existing title is kept.
        /// </summary>
        void initializeTitle()
        {
            // Get type, family, model from simple xml file
            string strType = null;
            string strFamily = null;
            string strModel = null;
            string title;

            XmlDocument domIdentity = new XmlDocument();
            // A separate document is used, so this reads the simplified message before any
            // xmlUpdate or XSLT changes made to dom.
            domIdentity.LoadXml(this.simpleAssetMessageXml);
            XmlNode nodeTemp = domIdentity.SelectSingleNode("//Identity/Type");
            if (nodeTemp != null)
            {
                strType = nodeTemp.InnerXml;

                nodeTemp = domIdentity.SelectSingleNode("//Identity/Family");
                if (nodeTemp != null)
                {
                    strFamily = nodeTemp.InnerXml;

                    nodeTemp = domIdentity.SelectSingleNode("//Identity/Model");
                    if (nodeTemp != null)
                    {
                        strModel = nodeTemp.InnerXml;
                    }
                }
            }

            // Effectively set the window title
            if (strModel != null && strFamily != null && strModel != null)
            {
                // strFamily is only read after Type was found, so a non-null strFamily means
                // strType is non-null here too.
                if (strType.Length > 2 && strFamily.Length > 2)
                {
                    title = strModel;
                }
                else
                {
                    // for example 700T07 or 700T
                    title = strType + strFamily + strModel;
                }

                // add device name from iq
                if (strName != null)
                {
                    // strName was filled by retrieveAssetMessage, so the title only gets a device
                    // name after a successful retrieval.
                    title = title + ": " + strName;
                }
            }
            else
            {
                // keep the current title
                title = this.Title;
            }

            Title = title;
        }

        /// <summary>
        /// Saves WindowState, Height and Width to WindowSettings.xml in the per-user, per-assembly
        /// isolated store. FileMode.Create overwrites any earlier file. OnInitialized reads the
        /// same element names back, so renaming one here breaks restoring it.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            // The base call runs first; the window's properties are still readable afterwards for
            // saving.
            base.OnClosed(e);

            IsolatedStorageFile isoStore =
                IsolatedStorageFile.GetUserStoreForAssembly();

            using (System.IO.IsolatedStorage.IsolatedStorageFileStream storageStream =
                // Create the file in the root directory
                new IsolatedStorageFileStream("WindowSettings.xml", FileMode.Create, isoStore))
            {
                // A null encoding makes XmlTextWriter write UTF-8 with no encoding declaration,
                // which XmlDocument.Load reads back without trouble.
                using (XmlTextWriter writer = new XmlTextWriter(storageStream, null))
                {
                    writer.WriteStartElement("WindowSettings");
                    writer.WriteStartElement("WindowState");
                    writer.WriteValue(WindowState.ToString());
                    writer.WriteEndElement();
                    writer.WriteStartElement("Height");
                    writer.WriteValue(this.Height);
                    writer.WriteEndElement();
                    writer.WriteStartElement("Width");
                    writer.WriteValue(this.Width);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
            }
        }

        /// <summary>
        /// Runs before the Loaded event, so the values restored here are in place when WindowLoaded
        /// applies them. It also hooks a process-wide handler for unhandled exceptions. A settings
        /// file that is not valid XML makes Load throw an exception the catch below does not cover.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Add handler for all unhandled exceptions
            AppDomain.CurrentDomain.UnhandledException +=
                new UnhandledExceptionEventHandler(MyUnhandledExceptionHandler);

            // Retrieve window settings from xml, use as base starting
            // dimensions and window state
            IsolatedStorageFile isoStore =
                IsolatedStorageFile.GetUserStoreForAssembly();
            try
            {
                using (System.IO.IsolatedStorage.IsolatedStorageFileStream storageStream =
                    // Open the file in the root directory
                    new IsolatedStorageFileStream("WindowSettings.xml", FileMode.Open, isoStore))
                {
                    XmlDocument dom = new XmlDocument();
                    dom.Load(storageStream);
                    XmlNode ws = dom.SelectSingleNode("//WindowSettings/WindowState");
                    if (ws != null)
                    {
                        try
                        {
                            // An unknown state string makes Enum.Parse throw ArgumentException,
                            // which is ignored, leaving the Maximized default.
                            restoreWindowState = (WindowState)Enum.Parse(typeof(WindowState), ws.InnerText);
                        }
                        catch (ArgumentException) { }
                    }

                    ws = dom.SelectSingleNode("//WindowSettings/Height");
                    if (ws != null)
                    {
                        // TryParse assigns its out argument even when it fails, so an unparsable
                        // Height here, or Width below, becomes 0 rather than keeping its default.
                        Double.TryParse(ws.InnerText, out restoreWindowHeight);
                    }

                    ws = dom.SelectSingleNode("//WindowSettings/Width");
                    if (ws != null)
                    {
                        Double.TryParse(ws.InnerText, out restoreWindowWidth);
                    }
                }
            }
            catch (FileNotFoundException) { /* that's fine */ }
        }

        /// <summary>
        /// Reports any exception that no handler caught, on any thread, by showing its full text.
        /// The UnhandledException event does not keep the process from terminating.
        /// </summary>
        static void MyUnhandledExceptionHandler(
            object sender, UnhandledExceptionEventArgs args)
        {
            Exception e = (Exception)args.ExceptionObject;

            MessageBox.Show(
                "Unhandled exception caught: " +
                e.ToString());
        }
        #endregion


        /// <summary>
        /// Row item for the Running Processes list. Its property names are the binding paths of the
        /// GridView columns in CreateProcessesExpander, so renaming one leaves that column blank.
        /// </summary>
        public class ProcessInfo
        {
            public ProcessInfo(string name, string id,
                string threadCount)
            {
                _name = name;
                _id = id;
                _threadCount = threadCount;
            }

            private string _name;
            public string Name
            {
                get { return _name; }
                set { _name = value; }
            }

            private string _id;
            public string Id
            {
                get { return _id; }
                set { _id = value; }
            }

            private string _threadCount;
            public string ThreadCount
            {
                get { return _threadCount; }
                set { _threadCount = value; }
            }
        }

        /// <summary>
        /// Observable collection of ProcessInfo that CreateProcessesExpander uses as the ListView's
        /// ItemsSource.
        /// </summary>
        public class myProcesses : System.Collections.ObjectModel.ObservableCollection<ProcessInfo>
        {
        }

        /// <summary>
        /// Menu handler that ends the application.
        /// </summary>
        void OnExitClick(Object sender, RoutedEventArgs args)
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Rebuilds the view: removes every panel, resets the cell position, then fetches and draws
        /// again. If extended info was fetched before, it is fetched again here on the UI thread
        /// rather than through the thread pool, so the window waits until it finishes.
        /// </summary>
        void OnRefreshClick(Object sender, RoutedEventArgs args)
        {
            // clear children
            this.myGrid.Children.Clear();
            // Resetting both puts the first rebuilt panel at the top-left cell; existing column
            // definitions are kept and reused.
            this.gridCol = 0;
            this.gridRow = 0;

            retrieveAssetAndDisplay();

            if (this.hasRetrievedExtendedInfo)
            {
                // Dispatcher.Invoke from the UI thread runs each handler straight away, so the
                // marshalling inside RetrieveAdditionalInfo also works on this path.
                RetrieveAdditionalInfo();
            }
        }

        /// <summary>
        /// Delegate signature for passing an enabled flag to specifyMenuItemRetrieveEnabled through
        /// the Dispatcher.
        /// </summary>
        private delegate void DelegateMenuItemState(bool enabled);
        /// <summary>
        /// Sets the extended-info menu item's enabled state; it must run on the UI thread, which
        /// owns the menu item.
        /// </summary>
        void specifyMenuItemRetrieveEnabled(bool enabled)
        {
            this.getExtendedInfoItem.IsEnabled = enabled;
        }

        /// <summary>
        /// Disables the menu item and shows a wait cursor, then runs RetrieveAdditionalInfo on a
        /// thread-pool thread so the window stays responsive. That method makes every control
        /// change through Dispatcher.Invoke and restores the cursor with ResetCursor on each exit
        /// path.
        /// </summary>
        void OnGetExtendedInfo(Object sender, RoutedEventArgs args)
        {
            // set the cursor to a wait cursor
            this.getExtendedInfoItem.IsEnabled = false;
            this.Cursor = Cursors.Wait;
            // The work item captures this window and needs no state argument.
            System.Threading.ThreadPool.QueueUserWorkItem(
                delegate
                {
                    RetrieveAdditionalInfo();
                });
        }

        /// <summary>
        /// Grows or shrinks topScrollViewer by the change in window height, and re-lays out the
        /// panels when the number of 225-unit rows that fit changes.
        /// </summary>
        void OnSizeChanged(Object sender, SizeChangedEventArgs args)
        {
            if (args.HeightChanged)
            {
                // The first layout pass reports a previous height of 0 and is ignored, so the
                // initial layout keeps the row definitions it started with.
                if (args.PreviousSize.Height != 0)
                {
                    // The viewer follows the window by the same delta: growing the window from 600
                    // to 700 adds 100 to the viewer's height.
                    this.topScrollViewer.Height = topScrollViewer.ActualHeight +
                        args.NewSize.Height - args.PreviousSize.Height;

                    int visibleExpandors;
                    // Integer division gives the rows that fit: 700 / 225 = 3. Fewer than 2 is
                    // raised to 2, so there are always at least two rows.
                    visibleExpandors = (int)this.topScrollViewer.Height / 225;
                    if (visibleExpandors < 2)
                    {
                        visibleExpandors = 2;
                    }

                    // Rearranging only when the row count changes avoids rebuilding the grid on
                    // every small resize.
                    if (visibleExpandors != this.myGrid.RowDefinitions.Count)
                    {
                        // rearrange and expand grid
                        RearrangeGrid();
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the row and column definitions from the current viewer height and moves every
        /// panel into column-major order. With 7 panels and 3 rows, 7 / 3 = 2 columns plus one for
        /// the remainder gives 3, and panel 4 goes to row 4 % 3 = 1, column 4 / 3 = 1. Each grid
        /// child is counted as one panel.
        /// </summary>
        void RearrangeGrid()
        {
            int totalExpandors = this.myGrid.Children.Count;

            int visibleExpandors = (int)this.topScrollViewer.Height / 225;
            if (visibleExpandors < 2)
            {
                visibleExpandors = 2;
            }

            // Ceiling division, so a partly filled last column still gets a definition.
            int totalColumns = totalExpandors / visibleExpandors;
            if ((totalExpandors % visibleExpandors) != 0)
            {
                totalColumns++;
            }

            // clear the old grid
            this.myGrid.ColumnDefinitions.Clear();
            // Both collections are rebuilt from scratch, so columns that the builders added one at
            // a time are replaced by exactly the number needed.
            this.myGrid.RowDefinitions.Clear();

            // populate rows and columns in grid
            for (int index = 0; index < visibleExpandors; index++)
            {
                RowDefinition rd = new RowDefinition();
                rd.Height = new System.Windows.GridLength(225);
                this.myGrid.RowDefinitions.Add(rd);
            }

            for (int index = 0; index < totalColumns; index++)
            {
                ColumnDefinition cd = new ColumnDefinition();
                cd.Width = new System.Windows.GridLength(350);
                this.myGrid.ColumnDefinitions.Add(cd);
            }

            // move children into proper cells
            for (int index = 0; index < totalExpandors; index++)
            {
                // Children are placed in the order they were added, which keeps the original panel
                // order after resizing.
                Grid.SetRow(this.myGrid.Children[index], index % visibleExpandors);
                Grid.SetColumn(this.myGrid.Children[index], index / visibleExpandors);
            }
        }

        /// <summary>
        /// Runs the extended diagnostics query and adds its results to the grid. Outside debug mode
        /// it initialises SS_ApiEx, reads the timeout and debug level from the registry, connects
        /// with retries, sends diagnosticXmlTemplate with a Get action and disconnects. In debug
        /// mode it reads the reply from a local file instead. The reply is parsed on the calling
        /// thread, and each section goes to a UI-thread handler through Dispatcher.Invoke, which
        /// waits for that handler to finish.
        /// </summary>
        void RetrieveAdditionalInfo()
        {
            // see if we're already processed
            if (this.hasRetrievedExtendedInfo == false)
            {
                // The flag is set as soon as a retrieval starts, even if it fails afterwards, so a
                // later refresh tries again.
                this.hasRetrievedExtendedInfo = true;
            }

            // Defaults are debug level 0 and a 10-second timeout, kept when the registry has no
            // usable value.
            uint debugLevelDefault = 0;
            uint connectionTimeOutDefault = 10;

            // if not debugging, import new diag xml
            StringBuilder sb = new StringBuilder();
            if (amDebugging == false)
            {
                // A new client is made for each retrieval. After a successful Connect, both
                // outcomes of DoAction end with Disconnect.
                Intermec.DeviceManagement.SmartSystem.SS_ApiEx ssapi =
                    new Intermec.DeviceManagement.SmartSystem.SS_ApiEx("SSPropertyViewer");

                // send license key to ssapi
                byte[] encodedkey = System.Text.Encoding.UTF8.GetBytes("YOUR-SSAPI-LICENSE-KEY");
                // Init receives the encoded key bytes before any other call on the client.
                ssapi.Init(encodedkey);

                // Opened read-only. When the key is missing, no connection is attempted and sb
                // stays empty.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(REGISTRY_KEY_SERVER, false);
                if (key != null)
                {
                    // get connection timeout
                    string timeout = (string)key.GetValue(REGISTRY_VALUE_CONNECTION_TIMEOUT);
                    // ConnectionTimeout is stored as a string; a value that Convert.ToUInt32
                    // rejects keeps the 10-second default.
                    if (timeout != null && timeout != string.Empty)
                    {
                        try
                        {
                            connectionTimeOutDefault = Convert.ToUInt32(timeout);
                        }
                        catch (Exception) { }
                    }

                    // get debugging level
                    byte[] debuglevel;
                    try
                    {
                        // DebugLevel is read as binary and only its first byte is used. A missing
                        // value or one of another registry type ends in the catch and gives 0.
                        debuglevel = (byte[])key.GetValue(REGISTRY_VALUE_DEBUG_LEVEL);
                        if (debuglevel.Length >= 1)
                        {
                            debugLevelDefault = debuglevel[0];
                        }
                    }
                    catch (Exception)
                    {
                        debugLevelDefault = 0;
                    }
                    key.Close();
                    ssapi.DebugLevel = debugLevelDefault;

                    // connect to SmartSystem Server
                    DateTime finishTime = DateTime.Now + new TimeSpan(0, 0,
                        (int)connectionTimeOutDefault);
                    uint iRet = 0;
                    // Retries Connect every 500 ms until the timeout window has passed, passing
                    // the same timeout to each call. With 10 seconds it keeps trying for roughly
                    // that long, plus however long the last call blocks.
                    while (DateTime.Now < finishTime)
                    {
                        iRet = ssapi.Connect(connectionTimeOutDefault);
                        if (iRet == (uint)SSErrorInfoEnum.E_SUCCESS)
                        {
                            break;
                        }
                        System.Threading.Thread.Sleep(500);
                    }

                    // report on error state
                    if (iRet != (uint)SSErrorInfoEnum.E_SUCCESS)
                    {
                        MessageBox.Show("SSAPI connect failed: error code " +
                            Enum.GetName(typeof(SSErrorInfoEnum), iRet));
                        // This return and the ones below come before the try whose finally resets
                        // the cursor, so each early exit resets it itself.
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, new
                            ResetCursorDelegate(ResetCursor));
                        return;
                    }

                    // ok, we're good
                    sb.EnsureCapacity(262144);
                    // sb gets a capacity of 262144 characters just before DoAction fills it with
                    // the reply, addressed by the core and client names from retrieveAssetMessage.
                    iRet = ssapi.DoAction(this.strCoreName, "Get",
                        this.diagnosticXmlTemplate,
                        sb, this.strClientName);
                    // E_SSAPI_OPERATION_FAILED is tolerated; the length check below then decides
                    // whether any data came back.
                    if (iRet != (uint)SSErrorInfoEnum.E_SUCCESS &&
                         iRet != (uint)SSErrorInfoEnum.E_SSAPI_OPERATION_FAILED)
                    {
                        MessageBox.Show("Unable to retrieve extended info: error code " +
                            Enum.GetName(typeof(SSErrorInfoEnum), iRet),
                            "Error Retrieving Extended Info",
                            MessageBoxButton.OK, MessageBoxImage.Hand);

                        try
                        {
                            ssapi.Disconnect();
                        }
                        catch { }
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, new
                            ResetCursorDelegate(ResetCursor));
                        return;
                    }

                    ssapi.Disconnect();

                    // An empty reply shows a notice and stops without touching the grid.
                    if (sb.Length == 0)
                    {
                        MessageBox.Show("No extended data was returned.", "No Extended Data",
                            MessageBoxButton.OK, MessageBoxImage.Information);
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, new
                            ResetCursorDelegate(ResetCursor));
                        return;
                    }
                }
            }
            else
            {
                // if debugging, fake xml file
                StreamReader sr = new StreamReader(@"c:\fakeextendedinfo.xml");
                // Debug mode substitutes the contents of a local file for the server reply. A
                // missing file throws out of this method before the try below.
                sb =
                    new StringBuilder(sr.ReadToEnd());
                sr.Close();
            }

            // now, add new stuff to grid
            try
            {
                // we have xml, time to process
                // process values for Display, Processes list, and Installed
                // applications lists into expanders
                XmlDocument xmlDom = new XmlDocument();
                // Parsing happens on the calling thread; only the panel builders run on the UI
                // thread.
                xmlDom.LoadXml(sb.ToString());

                // create display
                XmlNode displayNode = xmlDom.SelectSingleNode
                    ("//Subsystem[@Name='Device Monitor']/Group[@Name='Diagnostics']/Group[@Name='Display']");
                // Each XPath matches Group elements by their Name attribute, as laid out in
                // diagnosticXmlTemplate. SelectSingleNode returns null when a section is absent,
                // and each handler returns early on null; SelectNodes gives an empty list instead.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new
                    ProcessExpanderDelegate(CreateDisplayExpander), displayNode);

                // create processes list
                XmlNodeList processNodeList = xmlDom.SelectNodes
                    ("//Subsystem[@Name='Device Monitor']/Group[@Name='Diagnostics']/Group[@Name='Processes']");
                // Processes go through InvokeProcessesExpander, which adapts the Object argument
                // to the typed builder.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new
                    ProcessExpanderDelegate(InvokeProcessesExpander),
                    processNodeList);

                // create installed applications list
                XmlNodeList installedListNodes = xmlDom.SelectNodes
                    ("//Subsystem[@Name='Device Monitor']/Group[@Name='Diagnostics']/Group[@Name='InstalledApplications']");
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new
                    ProcessExpanderDelegate(CreateApplicationsExpander),
                    installedListNodes);

                // Create battery info
                XmlNode batteryNode = xmlDom.SelectSingleNode
                    ("//Subsystem[@Name='Device Monitor']/Group[@Name='Diagnostics']/Group[@Name='Battery']");
                // Battery fields are appended to the Battery panel that MakeExpander made, not
                // given a panel of their own.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new
                    ProcessExpanderDelegate(ProcessBatteryInfo),
                    batteryNode);

                // Create network adapter info
                XmlNodeList networkAdapterNodes = xmlDom.SelectNodes
                    ("//Subsystem[@Name='Device Monitor']/Group[@Name='Diagnostics']/Group[@Name='Network Adapters']");
                // Network adapters must be added before the WLAN and WWAN groups, because
                // ProcessWLANInfo looks for the "Network Adapter #n" panel created here to append
                // to.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new
                    ProcessExpanderDelegate(ProcessNetworkInfo),
                    networkAdapterNodes);

                // Create wireless info
                XmlNode wirelessNode = xmlDom.SelectSingleNode
                    ("//Subsystem[@Name='Device Monitor']/Group[@Name='Diagnostics']/Group[@Name='WLANInfo']");
                // A WLAN group carrying an Error attribute is skipped, so no empty or failed
                // wireless section is shown.
                if (wirelessNode != null && wirelessNode.Attributes.GetNamedItem("Error") == null)
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new
                        ProcessExpanderDelegate(ProcessWLANInfo),
                        wirelessNode);
                }

                wirelessNode = xmlDom.SelectSingleNode
                    ("//Subsystem[@Name='Device Monitor']/Group[@Name='Diagnostics']/Group[@Name='WWANInfo']");
                // WWAN data goes through the same ProcessWLANInfo handler and merges into its
                // adapter's panel by AdapterIndex, with the same Error check.
                if (wirelessNode != null && wirelessNode.Attributes.GetNamedItem("Error") == null)
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new
                        ProcessExpanderDelegate(ProcessWLANInfo),
                        wirelessNode);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Exception in RetrieveAdditionalInfo: " + e.ToString());
            }
            finally
            {
                // Restores the arrow cursor on the UI thread after success or after a parse or
                // handler failure.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new
                        ResetCursorDelegate(ResetCursor));
            }
        }

        /// <summary>
        /// Adds wireless fields to the panel of the adapter they belong to. The title "Network
        /// Adapter #n" is built from the AdapterIndex field and compared with each panel header, of
        /// either header shape; on a match, every other field is appended as "Name: value". When no
        /// panel matches, a new panel titled with the group's Name attribute is created at the next
        /// free cell.
        /// </summary>
        void ProcessWLANInfo(Object o)
        {
            try
            {
                XmlNode wirelessNode = o as XmlNode;
                if (wirelessNode == null)
                {
                    return;
                }

                XmlNode nodeIndex = wirelessNode.SelectSingleNode("Field[@Name='AdapterIndex']");
                // The AdapterIndex field must exist; without it this line throws and the catch
                // shows the exception.
                string strFieldName = string.Format("Network Adapter #{0}", nodeIndex.InnerText);
                StackPanel spAdapterDetail = null;

                // The search walks the control tree that every panel builder creates: StackPanel,
                // then Border, then Expander with a ScrollViewer holding a StackPanel.
                foreach (UIElement child in this.myGrid.Children)
                {
                    StackPanel sp = child as StackPanel;
                    if (sp != null)
                    {
                        UIElement childSp = sp.Children[0];
                        Border b = childSp as Border;
                        if (b != null)
                        {
                            childSp = b.Child;
                            Expander e = childSp as Expander;
                            if (e != null)
                            {
                                System.Windows.Controls.Primitives.BulletDecorator db = e.Header as
                                    System.Windows.Controls.Primitives.BulletDecorator;

                                TextBlock tb = null;
                                if (db == null)
                                {
                                    tb = e.Header as TextBlock;
                                }
                                else
                                {
                                    tb = db.Child as TextBlock;
                                }

                                if (tb != null && tb.Text == strFieldName)
                                {
                                    try
                                    {
                                        // If the matched panel has no scroll viewer, the exception
                                        // is swallowed and the search goes on with the next grid
                                        // child.
                                        ScrollViewer scroll = e.Content as ScrollViewer;
                                        spAdapterDetail = scroll.Content as StackPanel;
                                        break;
                                    }
                                    catch { }
                                }
                            }
                        }
                    }
                }

                // add fields to the expander
                XmlNodeList wirelessNodes =
                    wirelessNode.SelectNodes("Field[@Name!='AdapterIndex']");

                // The field query keeps only Fields that have a Name attribute other than
                // AdapterIndex, which the Attributes["Name"] lookups rely on.
                if (spAdapterDetail != null)
                {
                    foreach (XmlNode node in wirelessNodes)
                    {
                        TextBlock tb = new TextBlock();
                        tb.Text = string.Format("{0}: {1}",
                            node.Attributes["Name"].InnerText,
                            node.InnerText);
                        spAdapterDetail.Children.Add(tb);
                    }
                }
                else
                {
                    // create the expander, add the clicker and info stackpanels
                    StackPanel sp = new StackPanel();

                    // add new columns to the grid, until we have enough
                    this.gridCol = this.myGrid.Children.Count / this.myGrid.RowDefinitions.Count;
                    // New panels go to the cell after the last grid child: with 3 rows and 7
                    // children, column 7 / 3 = 2 and row 7 % 3 = 1. This uses the child count, not
                    // the index kept during the first build.
                    this.gridRow = this.myGrid.Children.Count % this.myGrid.RowDefinitions.Count;
                    if (this.gridCol >= this.myGrid.ColumnDefinitions.Count)
                    {
                        ColumnDefinition cd = new ColumnDefinition();
                        cd.Width = new System.Windows.GridLength(350);
                        this.myGrid.ColumnDefinitions.Add(cd);
                    }

                    Grid.SetRow(sp, gridRow);
                    Grid.SetColumn(sp, gridCol);

                    sp.Background = new SolidColorBrush(Color.FromArgb(0xFF, 0x6D, 0x8C, 0xDE));
                    sp.Margin = this.thicknessStackPanel;

                    // a border to pump up the colors
                    Border bdrMaintainColors = new Border();
                    bdrMaintainColors.Background = new SolidColorBrush(Color.FromArgb(0xFF, 0xD7, 0xDE, 0xF8));
                    bdrMaintainColors.BorderBrush = this.brushExpanderBorder;
                    bdrMaintainColors.BorderThickness = new Thickness(2.0);

                    // the whole widget, a clickable title, followed by a info stackpanel
                    Expander expander = new Expander();
                    bdrMaintainColors.Child = expander;

                    // the clickable title text
                    TextBlock tb = new TextBlock();
                    // The fallback title is the group's own Name attribute, such as WLANInfo,
                    // since no adapter panel matched.
                    tb.Text = wirelessNode.Attributes["Name"].InnerText;
                    tb.FontWeight = System.Windows.FontWeights.Bold;
                    tb.Margin = new Thickness(20, 0, 0, 0);
                    tb.Foreground = Brushes.DarkSlateBlue;
                    expander.Header = tb;

                    // The stackpanel that holds the variable xml info
                    StackPanel spDetail = new StackPanel();
                    foreach (XmlNode node in wirelessNode.SelectNodes("Field[@Name!='AdapterIndex']"))
                    {
                        TextBlock tbDetail = new TextBlock();
                        tbDetail.Text = string.Format("{0}: {1}",
                            node.Attributes["Name"].InnerText,
                            node.InnerText);

                        spDetail.Children.Add(tbDetail);
                    }

                    // set up the scroll area and stack onto expander
                    ScrollViewer scroll = new ScrollViewer();
                    scroll.Content = spDetail;
                    scroll.Height = 170;
                    scroll.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

                    expander.Content = scroll;

                    expander.IsExpanded = true;

                    // add to stackpanel, add stackpanel to grid
                    sp.Children.Add(bdrMaintainColors);
                    this.myGrid.Children.Add(sp);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Exception in ProcessWLANInfo: " + e.ToString());
            }
        }


        /// <summary>
        /// Adds one panel per network adapter group, titled "Network Adapter #" plus the group's
        /// Instance attribute, listing every field except AdapterIndex as "Name: value".
        /// ProcessWLANInfo matches its AdapterIndex text against this title, so Instance and
        /// AdapterIndex must agree for wireless data to merge.
        /// </summary>
        void ProcessNetworkInfo(Object o)
        {
            try
            {
                XmlNodeList networkAdapterNodes = o as XmlNodeList;
                if (networkAdapterNodes == null)
                {
                    return;
                }

                // Each adapter takes the next free cell, based on the grid's child count at that
                // moment.
                foreach (XmlNode nextNetworkAdapter in networkAdapterNodes)
                {
                    // create the expander, add the clicker and info stackpanels
                    StackPanel sp = new StackPanel();

                    // add new columns to the grid, until we have enough
                    this.gridCol = this.myGrid.Children.Count / this.myGrid.RowDefinitions.Count;
                    this.gridRow = this.myGrid.Children.Count % this.myGrid.RowDefinitions.Count;
                    if (this.gridCol >= this.myGrid.ColumnDefinitions.Count)
                    {
                        ColumnDefinition cd = new ColumnDefinition();
                        cd.Width = new System.Windows.GridLength(350);
                        this.myGrid.ColumnDefinitions.Add(cd);
                    }

                    Grid.SetRow(sp, gridRow);
                    Grid.SetColumn(sp, gridCol);

                    sp.Background = new SolidColorBrush(Color.FromArgb(0xFF, 0x6D, 0x8C, 0xDE));
                    sp.Margin = this.thicknessStackPanel;

                    // a border to pump up the colors
                    Border bdrMaintainColors = new Border();
                    bdrMaintainColors.Background = new SolidColorBrush(Color.FromArgb(0xFF, 0xD7, 0xDE, 0xF8));
                    bdrMaintainColors.BorderBrush = this.brushExpanderBorder;
                    bdrMaintainColors.BorderThickness = new Thickness(2.0);

                    // the whole widget, a clickable title w/bullet, followed by a info stackpanel
                    Expander expander = new Expander();
                    bdrMaintainColors.Child = expander;

                    // the clickable title text with bullet icon
                    System.Windows.Controls.Primitives.BulletDecorator bullet =
                        new System.Windows.Controls.Primitives.BulletDecorator();
                    Image img = new Image();
                    BitmapImage bi = new BitmapImage();
                    bi.BeginInit();
                    bi.UriSource = new Uri("pack://application:,,/Images/3D_Connect_v1.ico");
                    bi.EndInit();
                    img.Source = bi;
                    img.Width = 32;
                    bullet.Bullet = img;
                    TextBlock tb = new TextBlock();
                    // The Instance attribute is required. A group without it throws into the
                    // catch, which also ends the loop for the remaining adapters.
                    tb.Text = string.Format("Network Adapter #{0}", nextNetworkAdapter.Attributes["Instance"].InnerText);
                    tb.FontWeight = System.Windows.FontWeights.Bold;
                    tb.Margin = new Thickness(20, 0, 0, 0);
                    tb.Foreground = Brushes.DarkSlateBlue;
                    bullet.Child = tb;
                    expander.Header = bullet;

                    // The stackpanel that holds the variable xml info
                    StackPanel spDetail = new StackPanel();
                    foreach (XmlNode node in nextNetworkAdapter.SelectNodes("Field"))
                    {
                        // AdapterIndex is left out because the header title already carries the
                        // adapter number.
                        if (node.Attributes["Name"].InnerText == "AdapterIndex")
                        {
                            // skip adaptor index
                            continue;
                        }

                        TextBlock tbDetail = new TextBlock();
                        tbDetail.Text = string.Format("{0}: {1}",
                            node.Attributes["Name"].InnerText,
                            node.InnerText);

                        spDetail.Children.Add(tbDetail);
                    }

                    // set up the scroll area and stack onto expander
                    ScrollViewer scroll = new ScrollViewer();
                    scroll.Content = spDetail;
                    scroll.Height = 170;
                    scroll.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

                    expander.Content = scroll;

                    expander.IsExpanded = true;

                    // add to stackpanel, add stackpanel to grid
                    sp.Children.Add(bdrMaintainColors);
                    this.myGrid.Children.Add(sp);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Exception in ProcessNetworkInfo: " + e.ToString());
            }
        }

        /// <summary>
        /// Appends the non-empty battery fields to the panel whose icon header reads exactly
        /// "Battery", as MakeExpander builds for a node named Battery. If no such panel exists the
        /// data is dropped and no panel is created.
        /// </summary>
        void ProcessBatteryInfo(Object o)
        {
            try
            {
                XmlNode batteryNode = o as XmlNode;
                if (batteryNode == null)
                {
                    return;
                }

                StackPanel spBatteryDetail = null;

                // Only panels whose header has an icon are checked, since MakeExpander gives every
                // Battery node an icon.
                foreach (UIElement child in this.myGrid.Children)
                {
                    StackPanel sp = child as StackPanel;
                    if (sp != null)
                    {
                        UIElement childSp = sp.Children[0];
                        Border b = childSp as Border;
                        if (b != null)
                        {
                            childSp = b.Child;
                            Expander e = childSp as Expander;
                            if (e != null)
                            {
                                System.Windows.Controls.Primitives.BulletDecorator db = e.Header as
                                    System.Windows.Controls.Primitives.BulletDecorator;
                                if (db != null)
                                {
                                    TextBlock tb = db.Child as TextBlock;
                                    // Exact text match, so a panel titled Battery2 is not extended
                                    // here.
                                    if (tb != null && tb.Text == "Battery")
                                    {
                                        ScrollViewer scroll = e.Content as ScrollViewer;
                                        if (scroll == null)
                                        {
                                            break;
                                        }

                                        spBatteryDetail = scroll.Content as StackPanel;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                // add fields to the expander
                XmlNodeList fieldNodes =
                    batteryNode.SelectNodes("Field");

                // Without a matching panel the fields are not displayed.
                if (spBatteryDetail != null)
                {
                    foreach (XmlNode node in fieldNodes)
                    {
                        // Empty fields are skipped, so a missing reading adds no blank line.
                        if (node.InnerText.Length == 0)
                        {
                            continue;
                        }

                        TextBlock tb = new TextBlock();
                        tb.Text = string.Format("{0}: {1}",
                            node.Attributes["Name"].InnerText,
                            node.InnerText);
                        spBatteryDetail.Children.Add(tb);
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Exception in ProcessBatteryInfo: " + e.ToString());
            }
        }

        /// <summary>
        /// Builds the Installed Applications panel with one line per group that has a Name field;
        /// an empty list adds nothing. The helper can set a tooltip from the field's Description,
        /// but its DisplayName label is overwritten when Text is set to the bare name below.
        /// </summary>
        void CreateApplicationsExpander(Object o)
        {
            try
            {
                XmlNodeList installedAppNodes = o as XmlNodeList;
                if (installedAppNodes == null)
                {
                    return;
                }

                // No panel is created for an empty list, so no empty Installed Applications panel
                // appears.
                if (installedAppNodes.Count == 0)
                {
                    return;
                }

                // create the expander, add the clicker and info stackpanels
                StackPanel sp = new StackPanel();

                // add new columns to the grid, until we have enough
                this.gridCol = this.myGrid.Children.Count / this.myGrid.RowDefinitions.Count;
                // The panel takes the next free cell based on the grid's child count, like the
                // other extended panels.
                this.gridRow = this.myGrid.Children.Count % this.myGrid.RowDefinitions.Count;
                if (this.gridCol >= this.myGrid.ColumnDefinitions.Count)
                {
                    ColumnDefinition cd = new ColumnDefinition();
                    cd.Width = new System.Windows.GridLength(350);
                    this.myGrid.ColumnDefinitions.Add(cd);
                }

                Grid.SetRow(sp, gridRow);
                Grid.SetColumn(sp, gridCol);

                sp.Background = new SolidColorBrush(Color.FromArgb(0xFF, 0x6D, 0x8C, 0xDE));
                sp.Margin = this.thicknessStackPanel;

                // a border to pump up the colors
                Border bdrMaintainColors = new Border();
                bdrMaintainColors.Background = new SolidColorBrush(Color.FromArgb(0xFF, 0xD7, 0xDE, 0xF8));
                bdrMaintainColors.BorderBrush = this.brushExpanderBorder;
                bdrMaintainColors.BorderThickness = new Thickness(2.0);

                // the whole widget, a clickable title w/bullet, followed by a info stackpanel
                Expander expander = new Expander();
                bdrMaintainColors.Child = expander;

                // the clickable title text with bullet icon
                System.Windows.Controls.Primitives.BulletDecorator bullet =
                    new System.Windows.Controls.Primitives.BulletDecorator();
                Image img = new Image();
                BitmapImage bi = new BitmapImage();
                bi.BeginInit();
                bi.UriSource = new Uri("pack://application:,,/Images/SmartSystemsPackageBundle.ico");
                bi.EndInit();
                img.Source = bi;
                img.Width = 32;
                bullet.Bullet = img;
                TextBlock tb = new TextBlock();
                tb.Text = "Installed Applications";
                tb.FontWeight = System.Windows.FontWeights.Bold;
                tb.Margin = new Thickness(20, 0, 0, 0);
                tb.Foreground = Brushes.DarkSlateBlue;
                bullet.Child = tb;
                expander.Header = bullet;

                // The stackpanel that holds the variable xml info
                StackPanel spDetail = new StackPanel();
                foreach (XmlNode node in installedAppNodes)
                {
                    TextBlock tbDetail = new TextBlock();

                    string strApplicationName = null;
                    foreach (XmlNode fieldNode in node.ChildNodes)
                    {
                        if (fieldNode.Name != "Field")
                        {
                            continue;
                        }

                        // Only the field named Name is used; other fields of an application group
                        // are ignored.
                        if (fieldNode.Attributes["Name"].InnerText == "Name")
                        {
                            strApplicationName = fieldNode.InnerText;
                            addDescriptionToolTipAndUpdateDisplayName(fieldNode, fieldNode, tbDetail);
                        }
                    }

                    if (strApplicationName != null)
                    {
                        // Setting Text here replaces any DisplayName label the helper applied,
                        // leaving only its tooltip.
                        tbDetail.Text = strApplicationName;

                        spDetail.Children.Add(tbDetail);
                    }
                }

                // set up the scroll area and stack onto expander
                ScrollViewer scroll = new ScrollViewer();
                scroll.Content = spDetail;
                scroll.Height = 170;
                scroll.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

                expander.Content = scroll;

                expander.IsExpanded = true;

                // add to stackpanel, add stackpanel to grid
                sp.Children.Add(bdrMaintainColors);
                this.myGrid.Children.Add(sp);
            }
            catch (Exception e)
            {
                MessageBox.Show("Exception in CreateApplicationsExpander: " + e.ToString());
            }
        }

        /// <summary>
        /// Builds the Display panel from the Width, Height and Colors fields; Width 240 and Height
        /// 320 give "Resolution: 240x320". Without both dimensions no panel is added, and a missing
        /// Colors field shows as "(unknown)".
        /// </summary>
        void CreateDisplayExpander(Object o)
        {
            try
            {
                string strHeight = null;
                string strWidth = null;
                string strColors = null;

                XmlNode displayNode = o as XmlNode;
                if (displayNode == null)
                {
                    return;
                }

                foreach (XmlNode node in displayNode.ChildNodes)
                {
                    if (node.Name != "Field")
                    {
                        continue;
                    }

                    // Matching is by the Name attribute; a later field with the same name replaces
                    // an earlier one's value.
                    if (node.Attributes["Name"].InnerText == "Width")
                    {
                        strWidth = node.InnerText;
                    }
                    if (node.Attributes["Name"].InnerText == "Height")
                    {
                        strHeight = node.InnerText;
                    }
                    if (node.Attributes["Name"].InnerText == "Colors")
                    {
                        strColors = node.InnerText;
                    }
                }

                // Both dimensions are needed for the resolution line, so a partial Display group
                // adds no panel.
                if (strHeight == null || strWidth == null)
                {
                    return;
                }

                if (strColors == null)
                {
                    strColors = "(unknown)";
                }

                // create the expander, add the clicker and info stackpanels
                StackPanel sp = new StackPanel();

                // add new columns to the grid, until we have enough
                this.gridCol = this.myGrid.Children.Count / this.myGrid.RowDefinitions.Count;
                this.gridRow = this.myGrid.Children.Count % this.myGrid.RowDefinitions.Count;
                if (this.gridCol >= this.myGrid.ColumnDefinitions.Count)
                {
                    ColumnDefinition cd = new ColumnDefinition();
                    cd.Width = new System.Windows.GridLength(350);
                    this.myGrid.ColumnDefinitions.Add(cd);
                }

                Grid.SetRow(sp, gridRow);
                Grid.SetColumn(sp, gridCol);

                sp.Background = new SolidColorBrush(Color.FromArgb(0xFF, 0x6D, 0x8C, 0xDE));
                sp.Margin = this.thicknessStackPanel;

                // a border to pump up the colors
                Border bdrMaintainColors = new Border();
                bdrMaintainColors.Background = new SolidColorBrush(Color.FromArgb(0xFF, 0xD7, 0xDE, 0xF8));
                bdrMaintainColors.BorderBrush = this.brushExpanderBorder;
                bdrMaintainColors.BorderThickness = new Thickness(2.0);

                // the whole widget, a clickable title w/bullet, followed by a info stackpanel
                Expander expander = new Expander();
                bdrMaintainColors.Child = expander;

                // the clickable title text with bullet icon
                System.Windows.Controls.Primitives.BulletDecorator bullet =
                    new System.Windows.Controls.Primitives.BulletDecorator();
                Image img = new Image();
                BitmapImage bi = new BitmapImage();
                bi.BeginInit();
                bi.UriSource = new Uri("pack://application:,,/Images/display.png");
                bi.EndInit();
                img.Source = bi;
                img.Width = 32;
                bullet.Bullet = img;
                TextBlock tb = new TextBlock();
                tb.Text = "Display";
                tb.FontWeight = System.Windows.FontWeights.Bold;
                tb.Margin = new Thickness(20, 0, 0, 0);
                tb.Foreground = Brushes.DarkSlateBlue;
                bullet.Child = tb;
                expander.Header = bullet;

                // The stackpanel that holds the variable xml info
                StackPanel spDetail = new StackPanel();
                {
                    TextBlock tbDetail = new TextBlock();
                    // Width comes before height in the resolution text.
                    tbDetail.Text = string.Format(
                        "Resolution: {0}x{1}", 
                        strWidth, 
                        strHeight);
                    tbDetail.TextWrapping = TextWrapping.Wrap;

                    spDetail.Children.Add(tbDetail);

                    tbDetail = new TextBlock();
                    tbDetail.Text = string.Format(
                        "Colors: {0}",
                        strColors);
                    tbDetail.TextWrapping = TextWrapping.Wrap;

                    spDetail.Children.Add(tbDetail);
                }

                // set up the scroll area and stack onto expander
                ScrollViewer scroll = new ScrollViewer();
                scroll.Content = spDetail;
                scroll.Height = 170;
                scroll.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

                expander.Content = scroll;

                expander.IsExpanded = true;

                // add to stackpanel, add stackpanel to grid
                sp.Children.Add(bdrMaintainColors);
                this.myGrid.Children.Add(sp);
            }
            catch (Exception e)
            {
                MessageBox.Show("Exception in CreateDisplayExpander: " + e.ToString());
            }
        }

        /// <summary>
        /// Adapts the Object-typed ProcessExpanderDelegate call to the typed
        /// CreateProcessesExpander. The cast throws if the argument is not an XmlNodeList, and that
        /// throw is outside any catch in this method.
        /// </summary>
        void InvokeProcessesExpander(Object o)
        {
            CreateProcessesExpander((XmlNodeList)o);
        }

        /// <summary>
        /// Builds the Running Processes panel as a ListView with Name, Id and thread-count columns
        /// bound to ProcessInfo. Only groups with a Name field become rows, a missing Id or
        /// ThreadCount shows as empty, and the panel is added even when there are no rows.
        /// </summary>
        void CreateProcessesExpander(XmlNodeList proclist)
        {
            try
            {
                // create the expander, add the clicker and info stackpanels
                StackPanel sp = new StackPanel();

                // add new columns to the grid, until we have enough
                this.gridCol = this.myGrid.Children.Count / this.myGrid.RowDefinitions.Count;
                this.gridRow = this.myGrid.Children.Count % this.myGrid.RowDefinitions.Count;
                if (this.gridCol >= this.myGrid.ColumnDefinitions.Count)
                {
                    ColumnDefinition cd = new ColumnDefinition();
                    cd.Width = new System.Windows.GridLength(350);
                    this.myGrid.ColumnDefinitions.Add(cd);
                }

                Grid.SetRow(sp, gridRow);
                Grid.SetColumn(sp, gridCol);

                sp.Background = new SolidColorBrush(Color.FromArgb(0xFF, 0x6D, 0x8C, 0xDE));
                sp.Margin = this.thicknessStackPanel;

                // a border to pump up the colors
                Border bdrMaintainColors = new Border();
                bdrMaintainColors.Background = new SolidColorBrush(Color.FromArgb(0xFF, 0xD7, 0xDE, 0xF8));
                bdrMaintainColors.BorderBrush = this.brushExpanderBorder;
                bdrMaintainColors.BorderThickness = new Thickness(2.0);

                // the whole widget, a clickable title w/bullet, followed by a info stackpanel
                Expander expander = new Expander();
                expander.Margin = new Thickness(3, 0, 0, 0);
                bdrMaintainColors.Child = expander;

                // the clickable title text with bullet icon
                System.Windows.Controls.Primitives.BulletDecorator bullet =
                    new System.Windows.Controls.Primitives.BulletDecorator();
                Image img = new Image();
                BitmapImage bi = new BitmapImage();
                bi.BeginInit();
                bi.UriSource = new Uri("pack://application:,,/Images/otheroptions.ico");
                bi.EndInit();
                img.Source = bi;
                img.Width = 32;
                bullet.Bullet = img;
                TextBlock tb = new TextBlock();
                tb.Text = "Running Processes";
                tb.FontWeight = System.Windows.FontWeights.Bold;
                tb.Margin = new Thickness(20, 0, 0, 0);
                tb.Foreground = Brushes.DarkSlateBlue;
                bullet.Child = tb;
                expander.Header = bullet;

                // create a listview, add it as content for an expander
                ListView pl = new ListView();
                // The GridView provides the column layout, and its columns can be reordered by
                // dragging their headers.
                GridView myGridView = new GridView();
                myGridView.ColumnHeaderToolTip = "Process Information";
                myGridView.AllowsColumnReorder = true;

                // add in "process name", "process id", "thread count"
                myProcesses myProcesses = new myProcesses();

                GridViewColumn gvColumn = new GridViewColumn();
                // Binding paths must match ProcessInfo's property names exactly.
                gvColumn.DisplayMemberBinding = new Binding("Name");
                gvColumn.Header = "Name";
                gvColumn.Width = 100;
                myGridView.Columns.Add(gvColumn);

                gvColumn = new GridViewColumn();
                gvColumn.DisplayMemberBinding = new Binding("Id");
                gvColumn.Header = "Id";
                gvColumn.Width = 100;
                myGridView.Columns.Add(gvColumn);

                gvColumn = new GridViewColumn();
                gvColumn.DisplayMemberBinding = new Binding("ThreadCount");
                gvColumn.Header = "# Threads";
                gvColumn.Width = 100;
                myGridView.Columns.Add(gvColumn);

                // iterate through processes
                foreach (XmlNode node in proclist)
                {
                    string strProcessName = null;
                    string strId = null;
                    string strThreads = null;

                    foreach (XmlNode fieldNode in node.ChildNodes)
                    {
                        if (fieldNode.Name != "Field")
                        {
                            continue;
                        }

                        if (fieldNode.Attributes["Name"].InnerText == "Name")
                        {
                            strProcessName = fieldNode.InnerText;
                        }

                        if (fieldNode.Attributes["Name"].InnerText == "Id")
                        {
                            strId = fieldNode.InnerText;
                        }

                        if (fieldNode.Attributes["Name"].InnerText == "ThreadCount")
                        {
                            strThreads = fieldNode.InnerText;
                        }
                    }

                    // A group without a Name field is left out; blank Id and thread values keep
                    // the other columns from showing null.
                    if (strProcessName != null)
                    {
                        if (strId == null)
                        {
                            strId = "";
                        }

                        if (strThreads == null)
                        {
                            strThreads = "";
                        }

                        myProcesses.Add(new ProcessInfo(strProcessName, strId, strThreads));
                    }
                }

                // The collection is filled completely before it is bound, so the list shows all
                // rows at once.
                pl.ItemsSource = myProcesses;

                pl.View = myGridView;

                // set up the scroll area and stack onto expander
                ScrollViewer scroll = new ScrollViewer();
                scroll.Content = pl;
                scroll.Height = 170;
                scroll.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

                expander.Width = 325;

                expander.Content = scroll;

                expander.IsExpanded = true;

                // add to stackpanel, add stackpanel to grid
                sp.Children.Add(bdrMaintainColors);
                this.myGrid.Children.Add(sp);
            }
            catch (Exception e)
            {
                MessageBox.Show("Exception in CreateProcessesExpander: " + e.ToString());
            }
        }

        /// <summary>
        /// Signatures used with Dispatcher.Invoke. The handlers take their node or node list as
        /// Object, and ResetCursor takes nothing.
        /// </summary>
        private delegate void ProcessExpanderDelegate(Object o);
        private delegate void ResetCursorDelegate();
        /// <summary>
        /// Restores the normal cursor. RetrieveAdditionalInfo calls it through the Dispatcher from
        /// the worker thread on every exit path.
        /// </summary>
        void ResetCursor()
        {
            this.Cursor = Cursors.Arrow;
        }
    }
}
