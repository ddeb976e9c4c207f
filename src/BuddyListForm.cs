using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using RetroInstantMessenger.Properties;
using static RetroInstantMessenger.WebSocketManager;

namespace RetroInstantMessenger
{
    public class BuddyListForm : Form
    {
        /// <summary>
        /// One shared instance. GetInstance builds a new form after the previous one is disposed.
        /// </summary>
        private static BuddyListForm instance;
        public static BuddyListForm GetInstance()
        {
            if (instance == null || instance.IsDisposed)
            {
                instance = new BuddyListForm();
            }
            return instance;
        }

        // Track default groups
        private readonly HashSet<string> defaultGroups = new HashSet<string> { "Buddies", "Offline" };
        /// <summary>
        /// Case-insensitive so that window lookups agree with the case-insensitive screen-name
        /// matching used elsewhere.
        /// </summary>
        private readonly Dictionary<string, MessageWindowForm> openMessageWindows = new Dictionary<string, MessageWindowForm>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Set by the add buttons and consumed once by HandleTreeViewAfterLabelEdit. Without it
        /// every label edit is cancelled.
        /// </summary>
        private bool isAddingNewNode = false;
        /// <summary>
        /// Keeps OnLocationChanged from saving a position until BuddyListForm_Load has finished.
        /// </summary>
        private bool _isFormLoading = true;
        private bool isAway = false; // Track user's away status
        /// <summary>
        /// Used when no last away message is saved. The percent tokens pass through StripHtmlTags
        /// unchanged.
        /// </summary>
        private const string DEFAULT_AWAY_MESSAGE = "<HTML><BODY>Hi %n, I am away since %d at %t</BODY></HTML>";
        private string awayMessage = ""; // Store the custom away message
        private TreeNode hoveredNode;
        public BuddyListForm()
        {
            InitializeComponent();
            ApplyBackgroundTheme(); // Apply background theme on startup
            DarkMode.ApplyToForm(this); // Apply dark mode immediately
            
            // Subscribe to tab control events to update button visibility
            tabControl.SelectedIndexChanged += TabControl_SelectedIndexChanged;
            
            // Initial button visibility update
            UpdateButtonVisibility();
            
            // Set initial tab styling
            SetSelectedTabBold();
            
            // Add this after theme is applied
            buddyTreeView.LabelEdit = false; // Keep LabelEdit disabled until we're ready for it
            // Overrides the designer's LabelEdit = true. Editing is enabled only by the add
            // buttons, just before BeginEdit.
            listSetupTreeView.LabelEdit = false;
            
            // The dark-mode handlers are attached only when dark mode is on at construction. Each
            // handler checks DarkMode.IsEnabled again, so turning dark mode off later falls back
            // to default drawing.
            ConfigureTreeViewForDarkMode(buddyTreeView);
            ConfigureTreeViewForDarkMode(listSetupTreeView);
            
            // Custom paint handler for the form to fix the outline
            if (DarkMode.IsEnabled)
            {
                this.Paint += BuddyListForm_Paint;
                tabControl.Paint += TabControl_Paint;
            }
            
            // Initialize activity tracking for likely-away detection
            ActivityTracker.Initialize();
            // OnFormClosing cancels user closes without calling base, and base is what raises
            // FormClosing. So this handler, and the ActivityTracker disposal, runs only for other
            // close reasons such as application exit or system shutdown.
            this.FormClosing += (s, e) => ActivityTracker.Dispose();
        }
        
        private void TabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateButtonVisibility();
            SetSelectedTabBold();
        }
        
        /// <summary>
        /// Any tab other than tabOnline counts as List Setup.
        /// </summary>
        private void UpdateButtonVisibility()
        {
            bool isOnlineTab = tabControl.SelectedTab == tabOnline;
            
            // IM button should only be visible in the Online tab
            imButton.Visible = isOnlineTab;
            
            // The remaining buttons should only be visible in the List Setup tab
            addButton.Visible = !isOnlineTab;
            removeButton.Visible = !isOnlineTab;
            addGroupButton.Visible = !isOnlineTab;
        }

        private void SetSelectedTabBold()
        {
            Font boldFont = new Font(tabControl.Font, FontStyle.Bold);
            Font regularFont = new Font(tabControl.Font, FontStyle.Regular);

            for (int i = 0; i < tabControl.TabPages.Count; i++)
            {
                if (i == tabControl.SelectedIndex)
                {
                    tabControl.TabPages[i].Font = boldFont;
                }
                else
                {
                    tabControl.TabPages[i].Font = regularFont;
                }
            }
        }
        /// <summary>
        /// Switching to another tab and back forces the tab headers and pages to repaint. DoEvents
        /// pumps the queued paint between the two switches. Each switch raises
        /// SelectedIndexChanged, which reruns UpdateButtonVisibility and SetSelectedTabBold.
        /// </summary>
        public void RefreshTabs()
        {
            // Handle dark mode changes for tabs
            SetSelectedTabBold();
            
            // Use the DarkModeTabControl's RefreshDarkMode method
            tabControl?.RefreshDarkMode();
            
            // Force a complete repaint
            tabControl.Invalidate(true);
            tabControl.Update();
            tabControl.Refresh();
            
            // Refresh all tab pages as well
            foreach (TabPage page in tabControl.TabPages)
            {
                page.Invalidate(true);
                page.Update();
                page.Refresh();
            }
            
            // Make sure everything is properly refreshed
            int currentIndex = tabControl.SelectedIndex;
            if (tabControl.TabCount > 1)
            {
                // Example: index 0 goes to 1 and back to 0, and any other index goes to 0 and
                // back. With a single tab nothing is toggled.
                tabControl.SelectedIndex = currentIndex == 0 ? 1 : 0;
                Application.DoEvents();
                tabControl.SelectedIndex = currentIndex;
                Application.DoEvents();
            }
        }

        private void ConfigureTreeViewForDarkMode(TreeView treeView)
        {
            if (DarkMode.IsEnabled)
            {
                // Configure treeview to handle hover effects
                treeView.HotTracking = false; // We'll handle hover manually
                treeView.MouseMove += TreeView_MouseMove;
                treeView.MouseLeave += TreeView_MouseLeave;
                // OwnerDrawText leaves lines and expand buttons to the control, and only the label
                // is painted in TreeView_DrawNode.
                treeView.DrawMode = TreeViewDrawMode.OwnerDrawText; // Draw node text ourselves
                treeView.DrawNode += TreeView_DrawNode;
            }
        }

        /// <summary>
        /// hoveredNode is shared by both trees. The tree is repainted only when the node under the
        /// pointer changes, not on every move.
        /// </summary>
        private void TreeView_MouseMove(object sender, MouseEventArgs e)
        {
            if (!DarkMode.IsEnabled) return;
            
            TreeView treeView = (TreeView)sender;
            TreeNode node = treeView.GetNodeAt(e.Location);
            
            if (hoveredNode != node)
            {
                hoveredNode = node;
                treeView.Invalidate();
            }
        }

        private void TreeView_MouseLeave(object sender, EventArgs e)
        {
            if (DarkMode.IsEnabled && hoveredNode != null)
            {
                hoveredNode = null;
                ((TreeView)sender).Invalidate();
            }
        }

        private void TreeView_DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            if (!DarkMode.IsEnabled)
            {
                e.DrawDefault = true;
                return;
            }
            
            // Set default colors
            Color backColor = DarkMode.DarkTextBoxBackColor;
            // A node's own ForeColor, set from online or offline state when the node is built,
            // takes precedence over the theme's text colour.
            Color foreColor = e.Node.ForeColor != Color.Empty ? e.Node.ForeColor : DarkMode.DarkForeColor;
            
            // Check if this node is being hovered - add visual feedback for any buddy
            if (e.Node == hoveredNode && e.Node.Parent != null) // Apply to child nodes (buddies) only
            {
                backColor = DarkMode.GetBuddyHoverColor();
                foreColor = DarkMode.IsEnabled ? Color.White : Color.Black;
            }
            
            // Draw node background
            using (Brush backgroundBrush = new SolidBrush(backColor))
            {
                e.Graphics.FillRectangle(backgroundBrush, e.Bounds);
            }
            
            // Draw node text
            using (Brush textBrush = new SolidBrush(foreColor))
            {
                e.Graphics.DrawString(
                    e.Node.Text,
                    e.Node.NodeFont ?? e.Node.TreeView.Font,
                    textBrush,
                    e.Bounds.Location);
            }
            
            // Draw focus border if focused
            if ((e.State & TreeNodeStates.Focused) != 0)
            {
                ControlPaint.DrawFocusRectangle(e.Graphics, e.Bounds, foreColor, backColor);
            }
        }
        
        private void BuddyListForm_Paint(object sender, PaintEventArgs e)
        {
            if (!DarkMode.IsEnabled) return;
            
            // Draw a visible border around the tab control
            Rectangle rect = new Rectangle(tabControl.Left - 1, tabControl.Top - 1, 
                                          tabControl.Width + 1, tabControl.Height + 1);
            using (Pen pen = new Pen(DarkMode.DarkBorderColor))
            {
                e.Graphics.DrawRectangle(pen, rect);
            }
        }
        
        private void TabControl_Paint(object sender, PaintEventArgs e)
        {
            if (!DarkMode.IsEnabled) return;
            
            // Draw tab control border
            Rectangle rect = ((TabControl)sender).DisplayRectangle;
            // The rectangle grows 1 px up and left, and 1 px wider and taller. The 2 px pen then
            // straddles the page edge.
            rect.X -= 1;
            rect.Y -= 1;
            rect.Width += 1;
            rect.Height += 1;
            
            using (Pen pen = new Pen(DarkMode.DarkBorderColor, 2)) // Thicker line (2px)
            {
                e.Graphics.DrawRectangle(pen, rect);
            }
        }
        /// <summary>
        /// Position is restored before _isFormLoading is cleared, so moves made during Load are not
        /// saved back. A pending list stored before the form was ready is applied here.
        /// </summary>
        private void BuddyListForm_Load(object sender, EventArgs e)
        {
            WindowFormPreferences.LoadWindowPosition("BuddyListForm", this);
            
            // Load last away message if available
            string lastAwayMessage = Properties.Settings.Default.LastAwayMessage;
            if (!string.IsNullOrEmpty(lastAwayMessage))
            {
                awayMessage = lastAwayMessage;
            }
            else
            {
                // Use default away message if no saved message
                awayMessage = DEFAULT_AWAY_MESSAGE;
            }
            
            // Update menu item to reflect current mute setting
            UpdateMuteNotificationsMenuState();
            
            // Process any pending buddy list update that was stored when the form wasn't ready
            if (Globals.PendingBuddyListUpdate != null)
            {
                UpdateBuddyList(Globals.PendingBuddyListUpdate);
            }
            _isFormLoading = false;
        }

        /// <summary>
        /// "Random" picks one of the five names each call. Any other value is lower-cased and
        /// looked up as a resource name. An unknown name leaves the current image, initially the
        /// designer's, in place.
        /// </summary>
        public void ApplyBackgroundTheme()
        {
            string[] themes = { "bubble", "retro", "retrogreen", "matrix", "bash" };

            string selectedTheme = Properties.Settings.Default.BackgroundTheme;
            string chosen = selectedTheme == "Random"
                ? themes[new Random().Next(themes.Length)]
                : selectedTheme.ToLowerInvariant();

            var img = (System.Drawing.Image)Properties.Resources.ResourceManager.GetObject(chosen);
            if (img != null)
            {
                pictureBox1.Image = img;
            }
        }
        /// <summary>
        /// Both trees are rebuilt on the UI thread. Invoke is synchronous, so a background caller
        /// waits until the rebuild finishes.
        /// </summary>
        public void UpdateBuddyList(List<BuddyGroup> buddyList)
        {
            if (InvokeRequired)
            {
                Invoke(new Action(() => UpdateBuddyList(buddyList)));
                return;
            }

            UpdateOnlineTab(buddyList);
            UpdateListSetupTab(buddyList);
        }

        /// <summary>
        /// Rebuilds the tree from scratch. The server's "Offline" group is skipped, and offline
        /// buddies from every group are collected into one Offline node at the end. A group whose
        /// buddies are all offline is still added, with no children. A null list leaves the tree
        /// empty.
        /// </summary>
        private void UpdateOnlineTab(List<BuddyGroup> buddyList)
        {
            buddyTreeView.Nodes.Clear();

            if (buddyList == null)
            {
                Console.WriteLine("Buddy list is null.");
                return;
            }

            Console.WriteLine($"Updating online tab with {buddyList.Count} groups.");
            
            var globalOfflineBuddies = new List<Buddy>();

            foreach (var group in buddyList)
            {
                if (group.GroupName == "Offline") continue;
                
                TreeNode groupNode = new TreeNode(group.GroupName);
                
                foreach (var buddy in group.Buddies)
                {
                    TreeNode buddyNode = new TreeNode(buddy.Screenname)
                    {
                        Tag = buddy
                    };

                    if (buddy.Online)
                    {
                        buddyNode.ForeColor = DarkMode.GetBuddyOnlineColor();
                        groupNode.Nodes.Add(buddyNode);
                    }
                    else
                    {
                        buddyNode.ForeColor = DarkMode.GetBuddyOfflineColor();
                        globalOfflineBuddies.Add(buddy);
                    }
                }

                buddyTreeView.Nodes.Add(groupNode);
            }

            // Add global Offline group
            TreeNode offlineNode = new TreeNode("Offline");
            foreach (var buddy in globalOfflineBuddies)
            {
                TreeNode buddyNode = new TreeNode(buddy.Screenname)
                {
                    Tag = buddy,
                    ForeColor = System.Drawing.Color.Gray
                };

                offlineNode.Nodes.Add(buddyNode);
            }

            // The Offline node is added only when at least one buddy is offline.
            if (offlineNode.Nodes.Count > 0)
            {
                buddyTreeView.Nodes.Add(offlineNode);
            }

            // Update group counts after adding all buddies
            UpdateGroupCounts();
            buddyTreeView.ExpandAll();
        }

        /// <summary>
        /// The Buddies group is found by prefix because its text already carries a count after the
        /// first call. Example: 3 nodes under Buddies and 2 under Offline give "Buddies (3/5)".
        /// Online buddies in other groups count in neither number.
        /// </summary>
        private void UpdateGroupCounts()
        {
            // Find the Buddies group and count online/total buddies
            var buddiesGroup = buddyTreeView.Nodes.Cast<TreeNode>()
                .FirstOrDefault(n => n.Text.StartsWith("Buddies"));
            
            var offlineGroup = buddyTreeView.Nodes.Cast<TreeNode>()
                .FirstOrDefault(n => n.Text == "Offline");

            if (buddiesGroup != null)
            {
                int onlineCount = buddiesGroup.Nodes.Count; // All nodes in Buddies group are online
                int totalCount = onlineCount + (offlineGroup?.Nodes.Count ?? 0);
                buddiesGroup.Text = $"Buddies ({onlineCount}/{totalCount})";
            }

            // Offline group never shows count
            if (offlineGroup != null)
            {
                offlineGroup.Text = "Offline";
            }
        }

        /// <summary>
        /// Unlike the Online tab, each buddy stays in its own group and only its colour shows
        /// status. The server's "Offline" group is skipped here too.
        /// </summary>
        private void UpdateListSetupTab(List<BuddyGroup> buddyList)
        {
            listSetupTreeView.Nodes.Clear();

            if (buddyList == null)
            {
                Console.WriteLine("Buddy list is null.");
                return;
            }

            Console.WriteLine($"Updating list setup tab with {buddyList.Count} groups.");

            foreach (var group in buddyList)
            {
                if (group.GroupName == "Offline") continue;
                
                TreeNode groupNode = new TreeNode(group.GroupName);

                foreach (var buddy in group.Buddies)
                {
                    TreeNode buddyNode = new TreeNode(buddy.Screenname)
                    {
                        Tag = buddy
                    };

                    // Set color based on online status
                    buddyNode.ForeColor = buddy.Online ? DarkMode.GetBuddyOnlineColor() : DarkMode.GetBuddyOfflineColor();

                    groupNode.Nodes.Add(buddyNode);
                }

                listSetupTreeView.Nodes.Add(groupNode);
            }

            listSetupTreeView.ExpandAll();
        }
        public void HandleStatusUpdate(string buddyName, bool isOnline, string awayMsg = null, bool awayStatus = false)
        {
            if (InvokeRequired)
            {
                Invoke(new Action(() => HandleStatusUpdate(buddyName, isOnline, awayMsg, awayStatus)));
                return;
            }

            Console.WriteLine($"Handling status update for {buddyName}: {(isOnline ? "Online" : "Offline")}, Away: {awayStatus}, Message: {awayMsg}");
            
            // Update global data first
            UpdateGlobalBuddyData(buddyName, isOnline, awayMsg, awayStatus);
            
            // Update both tree views and any open chat windows
            UpdateBuddyStatusInAllTabs(buddyName, isOnline, awayMsg, awayStatus);
            
            Console.WriteLine($"Status update handling completed.");
        }

        private void UpdateGlobalBuddyData(string buddyName, bool isOnline, string awayMsg = null, bool awayStatus = false)
        {
            // Update the global buddy data in Globals.PendingBuddyListUpdate
            if (Globals.PendingBuddyListUpdate == null)
            {
                return;
            }

            // Mutates the Buddy objects in the pending list in place. Later calls to
            // UpdateBuddyList with this list, and GetBuddyByScreenname, then see the new status.
            // Only the first match across groups is changed. A null list is ignored without the
            // warning.
            foreach (var group in Globals.PendingBuddyListUpdate)
            {
                if (group.Buddies != null)
                {
                    var buddy = group.Buddies.FirstOrDefault(b => 
                        string.Equals(b.Screenname, buddyName, StringComparison.OrdinalIgnoreCase));
                    
                    if (buddy != null)
                    {
                        buddy.Online = isOnline;
                        buddy.AwayStatus = awayStatus;
                        buddy.AwayMsg = awayMsg;
                        Console.WriteLine($"Updated global buddy data for {buddyName}: Online={isOnline}, Away={awayStatus}");
                        return;
                    }
                }
            }

            Console.WriteLine($"Warning: Could not find buddy {buddyName} in global buddy list for status update");
        }
        // Update both the Online tab and List Setup tab
        private void UpdateBuddyStatusInAllTabs(string buddyName, bool isOnline, string awayMsg = null, bool awayStatus = false)
        {
            // Update Online tab
            UpdateBuddyStatusInTree(buddyTreeView, buddyName, isOnline, awayMsg, awayStatus);
            
            // Update List Setup tab
            UpdateBuddyStatusInTree(listSetupTreeView, buddyName, isOnline, awayMsg, awayStatus);
            
            // Update any open chat windows
            UpdateOpenChatWindows(buddyName, isOnline, awayMsg, awayStatus);
        }

        /// <summary>
        /// Removes every node whose text, minus " (Away)", matches buddyName case-insensitively, in
        /// every group. It then adds one fresh node under "Buddies" (online) or "Offline". In the
        /// List Setup tree this takes a buddy out of a custom group until the next full
        /// UpdateBuddyList rebuilds the tree.
        /// </summary>
        private void UpdateBuddyStatusInTree(TreeView treeView, string buddyName, bool isOnline, string awayMsg = null, bool awayStatus = false)
        {
            Console.WriteLine($"\n=== UpdateBuddyStatusInTree called ===");
            Console.WriteLine($"Buddy: {buddyName}, Online: {isOnline}, Away: {awayStatus}, AwayMsg: {awayMsg}");
            
            var nodesToRemove = new List<(TreeNode parent, TreeNode node)>();

            // Scan all groups and remove ALL instances of this buddy
            Console.WriteLine("Scanning for existing instances...");
            foreach (TreeNode groupNode in treeView.Nodes)
            {
                Console.WriteLine($"Checking group: {groupNode.Text} (has {groupNode.Nodes.Count} buddies)");
                for (int i = groupNode.Nodes.Count - 1; i >= 0; i--)
                {
                    var existingNode = groupNode.Nodes[i];
                    string cleanBuddyText = existingNode.Text.Replace(" (Away)", "");
                    Console.WriteLine($"  Buddy: '{existingNode.Text}' -> cleaned: '{cleanBuddyText}'");
                    
                    if (cleanBuddyText.Equals(buddyName, StringComparison.OrdinalIgnoreCase))
                    {
                        nodesToRemove.Add((groupNode, existingNode));
                        Console.WriteLine($"  *** MATCH FOUND - will remove '{existingNode.Text}' from '{groupNode.Text}'");
                    }
                }
            }

            // Remove all found instances
            Console.WriteLine($"Removing {nodesToRemove.Count} existing instances...");
            // Removal is deferred to this loop so that the enumeration over treeView.Nodes and
            // each group's Nodes is not changed while it runs.
            foreach (var (parent, node) in nodesToRemove)
            {
                Console.WriteLine($"Removing '{node.Text}' from '{parent.Text}'");
                parent.Nodes.Remove(node);
            }
            Console.WriteLine($"Removed {nodesToRemove.Count} instances of {buddyName}");

            // KEEP GROUPS SIMPLE: Just put online buddies in "Buddies" and offline ones in "Offline"
            string targetGroup = isOnline ? "Buddies" : "Offline";
            TreeNode targetGroupNode = null;
            
            // Find target group
            foreach (TreeNode node in treeView.Nodes)
            {
                // Matches either the bare name or the name plus a count suffix, because
                // UpdateGroupCounts renames the online tree's group to e.g. "Buddies (3/5)".
                if (node.Text == targetGroup || node.Text.StartsWith(targetGroup + " ("))
                {
                    targetGroupNode = node;
                    break;
                }
            }

            // Create target group if it doesn't exist
            if (targetGroupNode == null)
            {
                targetGroupNode = new TreeNode(targetGroup);
                treeView.Nodes.Add(targetGroupNode);
                Console.WriteLine($"Created new group: {targetGroup}");
            }

            // Create new buddy node with correct information
            var buddy = new Buddy
            {
                Screenname = buddyName,
                Online = isOnline,
                AwayMsg = awayMsg,
                AwayStatus = awayStatus,
                LastSeen = DateTime.UtcNow
            };

            // The Tag gets a new Buddy built only from the values passed in, with LastSeen set to
            // now. Any other fields of the previous node's Buddy are not carried over.
            TreeNode buddyNode = new TreeNode(buddyName)
            {
                Tag = buddy
            };

            // Set display text with away indicator
            if (awayStatus)
            {
                buddyNode.Text = $"{buddyName} (Away)";
                // Update tooltip to show away message
                if (!string.IsNullOrEmpty(awayMsg))
                {
                    buddyNode.ToolTipText = $"Away Message: {StripHtmlTags(awayMsg)}";
                }
                else
                {
                    buddyNode.ToolTipText = "Away";
                }
            }
            else
            {
                buddyNode.Text = buddyName;
                buddyNode.ToolTipText = ""; // Clear tooltip when not away
            }
            
            // Set color based on online status
            buddyNode.ForeColor = isOnline ? DarkMode.GetBuddyOnlineColor() : DarkMode.GetBuddyOfflineColor();

            // Add to target group
            targetGroupNode.Nodes.Add(buddyNode);

            Console.WriteLine($"Added {buddyName} to {targetGroup} group with status: {(isOnline ? "online" : "offline")}, away: {awayStatus}");
            
            treeView.ExpandAll();
            
            // Update group counts only for the online tree view
            if (treeView == buddyTreeView)
            {
                UpdateGroupCounts();
            }
            
            Console.WriteLine($"=== UpdateBuddyStatusInTree completed ===\n");
        }
        /// <summary>
        /// Reads the tree, not the data. Only the first top-level node whose text starts with
        /// "Buddies" is searched, so a buddy shown online under any other group yields false. An
        /// empty or null name is always false.
        /// </summary>
        public bool IsBuddyOnline(string buddyName)
        {
            if (string.IsNullOrEmpty(buddyName))
                return false;

            // Only check the "Buddies" group - if they're in there, they're online
            // No need to check "Offline" group since buddies are either in Buddies or Offline, never both
            foreach (TreeNode group in buddyTreeView.Nodes)
            {
                if (group.Text.StartsWith("Buddies"))
                {
                    // Check all buddies in this group
                    foreach (TreeNode node in group.Nodes)
                    {
                        // Clean the node text in case it has " (Away)" appended
                        string cleanNodeText = node.Text.Replace(" (Away)", "");
                        if (cleanNodeText.Equals(buddyName, StringComparison.OrdinalIgnoreCase))
                        {
                            return true; // Found in Buddies group = online
                        }
                    }
                    break; // We found the Buddies group, no need to check other groups
                }
            }

            return false; // Not found in Buddies group = offline or doesn't exist
        }
        /// <summary>
        /// Reaches separate windows through UpdateMessageWindowStatus, and the buddy's tab in the
        /// tabbed form when that form is open.
        /// </summary>
        private void UpdateOpenChatWindows(string buddyName, bool isOnline, string awayMsg = null, bool awayStatus = false)
        {
            UpdateMessageWindowStatus(buddyName, isOnline, awayMsg, awayStatus);
            Application.OpenForms.OfType<TabbedMessageForm>().FirstOrDefault()?.UpdateBuddyStatus(buddyName, isOnline, awayMsg, awayStatus);
        }

        private void UpdateMessageWindowTitle(MessageWindowForm window, string buddyName, bool isOnline)
        {
            window.Text = $"{buddyName} - {(isOnline ? "Online" : "Offline")}";
        }

        /// <summary>
        /// Only a registered, undisposed separate window is updated, on its own UI thread.
        /// </summary>
        private void UpdateMessageWindowStatus(string buddyName, bool isOnline, string awayMsg = null, bool awayStatus = false)
        {
            if (openMessageWindows.TryGetValue(buddyName, out var window) && !window.IsDisposed)
            {
                if (window.InvokeRequired)
                {
                    window.Invoke(new Action(() => window.UpdateBuddyStatus(isOnline, awayMsg, awayStatus)));
                    return;
                }
                window.UpdateBuddyStatus(isOnline, awayMsg, awayStatus);
            }
        }

        private void buddyTreeView_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            HandleTreeViewAfterLabelEdit(buddyTreeView, e);
        }

        private void listSetupTreeView_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            HandleTreeViewAfterLabelEdit(listSetupTreeView, e);
        }

        /// <summary>
        /// Entry point for both trees. Only nodes created by the add buttons are accepted, and
        /// every other label edit is cancelled. LabelEdit is switched off first, so another edit
        /// needs another button press.
        /// </summary>
        private async void HandleTreeViewAfterLabelEdit(TreeView treeView, NodeLabelEditEventArgs e)
        {
            // Disable LabelEdit immediately to ensure only two labels are active at a time
            treeView.LabelEdit = false;

            if (isAddingNewNode)
            {
                isAddingNewNode = false; // Reset the flag

                // WinForms passes a null Label when the user cancels or leaves the text unchanged.
                // Accepting "New Buddy" or "New Group" as typed therefore counts as empty, and the
                // node is removed.
                if (string.IsNullOrWhiteSpace(e.Label))
                {
                    e.CancelEdit = true;
                    MessageBox.Show("Label cannot be empty.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    e.Node.Remove(); // Remove the empty node
                    return;
                }

                // Top-level nodes are groups. Only nodes under a group are buddies.
                if (e.Node.Parent == null) // This is a group
                {
                    await AddNewGroup(e.Label);
                }
                else // This is a buddy
                {
                    await AddNewBuddy(e.Label, e.Node.Parent.Text);
                }

                // Update group counts after adding new buddy
                UpdateGroupCounts();
            }
            else
            {
                // Prevent editing existing items
                e.CancelEdit = true;
            }
        }

        /// <summary>
        /// The server's next buddy list is the only thing that adds the buddy for real. A failure
        /// only logs and shows a dialog.
        /// </summary>
        private async Task AddNewBuddy(string buddyName, string groupName)
        {
            try
            {
                Console.WriteLine($"Attempting to add buddy: {buddyName} to group: {groupName}");
                await WebSocketManager.AddBuddy(buddyName, groupName);
                Console.WriteLine($"AddBuddy request sent for {buddyName} in group {groupName}");
                // Don't add locally - wait for server to send confirmed buddy list
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error adding buddy: {ex.Message}");
                MessageBox.Show($"Failed to add buddy '{buddyName}' to group '{groupName}'.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void addButton_Click(object sender, EventArgs e)
        {
            try
            {
                Console.WriteLine("Add Buddy button pressed.");

                TreeView activeTreeView = tabControl.SelectedTab == tabOnline ? buddyTreeView : listSetupTreeView;
                TreeNode selectedNode = activeTreeView.SelectedNode;

                // Step 1: Determine the target group
                TreeNode targetGroup = (selectedNode != null && selectedNode.Parent == null) ? selectedNode : GetOrCreateGroup(activeTreeView, "Buddies");

                // Step 2: Create a new node and add it to the target group
                isAddingNewNode = true;
                TreeNode newBuddyNode = new TreeNode("New Buddy");

                targetGroup.Nodes.Add(newBuddyNode);
                activeTreeView.SelectedNode = newBuddyNode;
                // BeginEdit throws InvalidOperationException while LabelEdit is false, so it is
                // enabled just before. isAddingNewNode is set first so the AfterLabelEdit handler
                // accepts the result.
                activeTreeView.LabelEdit = true;

                // Start editing the new node's label
                newBuddyNode.BeginEdit();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error in addButton_Click: {ex.Message}");
                MessageBox.Show($"An error occurred: {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private async void removeButton_Click(object sender, EventArgs e)
        {
            try
            {
                Console.WriteLine("Remove button pressed.");

                TreeView activeTreeView = tabControl.SelectedTab == tabOnline ? buddyTreeView : listSetupTreeView;
                TreeNode selectedNode = activeTreeView.SelectedNode;

                if (selectedNode == null)
                {
                    MessageBox.Show("Please select a buddy or group to remove.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                if (selectedNode.Parent == null) // It's a group
                {
                    // "Buddies" and "Offline" cannot be removed. Everything else is removed only
                    // when the server sends a new list.
                    if (defaultGroups.Contains(selectedNode.Text))
                    {
                        MessageBox.Show($"{selectedNode.Text} is a default group and cannot be removed.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                    try
                    {
                        // Send group removal request - don't remove locally!
                        await WebSocketManager.RemoveGroup(selectedNode.Text);
                        
                        // Don't remove locally - wait for server to send confirmed buddy list
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"Error removing group: {ex.Message}");
                        MessageBox.Show($"Failed to remove group '{selectedNode.Text}'.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else // It's a buddy
                {
                    // The " (Away)" suffix is display-only and is removed before the name goes to
                    // the server.
                    string buddyName = selectedNode.Text.Replace(" (Away)", "");
                    string groupName = selectedNode.Parent.Text;

                    try
                    {
                        // Send buddy removal request - don't remove locally!
                        await WebSocketManager.RemoveBuddy(buddyName, groupName);
                        
                        // Don't remove locally - wait for server to send confirmed buddy list
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"Error removing buddy: {ex.Message}");
                        MessageBox.Show($"Failed to remove buddy '{buddyName}' from group '{groupName}'.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error in removeButton_Click: {ex.Message}");
                MessageBox.Show($"An error occurred: {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void addGroupButton_Click(object sender, EventArgs e)
        {
            try
            {
                Console.WriteLine("Add Group button pressed.");

                TreeView activeTreeView = tabControl.SelectedTab == tabOnline ? buddyTreeView : listSetupTreeView;

                // Create a new group node and add it to the tree view
                isAddingNewNode = true;
                TreeNode newGroupNode = new TreeNode("New Group");
                // Added at root level, so AfterLabelEdit sees a null Parent and sends it as a
                // group.
                activeTreeView.Nodes.Add(newGroupNode);
                activeTreeView.SelectedNode = newGroupNode;
                activeTreeView.LabelEdit = true;
                newGroupNode.BeginEdit();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error in addGroupButton_Click: {ex.Message}");
                MessageBox.Show($"An error occurred: {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Only buddy nodes in the Online tab open a chat. Group nodes have no parent.
        /// </summary>
        private void buddyTreeView_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (tabControl.SelectedTab != tabOnline || e.Node == null || e.Node.Parent == null)
                return; // Only handle buddy node clicks in Online tab

            string buddyName = e.Node.Text.Replace(" (Away)", "");

            OpenMessageWindow(buddyName);
        }

        /// <summary>
        /// CombineIMTabs decides between the shared tabbed form and one window per buddy. Separate
        /// windows are keyed case-insensitively and unregister themselves on FormClosed. The title
        /// reflects IsBuddyOnline only at creation.
        /// </summary>
        private void OpenMessageWindow(string buddyName)
        {
            // Check if we should use combined IM tabs
            if (Properties.Settings.Default.CombineIMTabs)
            {
                // Use the combined tabbed window instead
                TabbedMessageForm tabbedForm = TabbedMessageForm.GetInstance();
                tabbedForm.OpenConversation(buddyName);
            }
            else
            {
                // Use the original separate window approach
                if (!openMessageWindows.TryGetValue(buddyName, out MessageWindowForm window) || window.IsDisposed)
                {
                    MessageWindowForm newChatWindow = new MessageWindowForm(buddyName);

                    // Subscribe to FormClosed event to remove it from the collection
                    newChatWindow.FormClosed += (s, args) => openMessageWindows.Remove(buddyName);

                    // Add the new window to the collection
                    openMessageWindows[buddyName] = newChatWindow;

                    // Determine initial online status at form creation
                    bool isOnline = IsBuddyOnline(buddyName);

                    // Update the title immediately at creation
                    newChatWindow.Text = $"{buddyName} - {(isOnline ? "Online" : "Offline")}";

                    newChatWindow.Show();
                }
                else
                {
                    window.Show(); // A window hidden by grouping into tabs is shown again
                    window.Focus(); // Focus on the existing window
                }
            }
        }
        public void OpenMessageWindowForBuddy(string buddyName)
        {
            OpenMessageWindow(buddyName);
        }

        /// <summary>
        /// Gets an open message window for a specific buddy, if it exists
        /// </summary>
        /// <param name="buddyName">The name of the buddy</param>
        /// <returns>The MessageWindowForm if it exists and is not disposed, otherwise null</returns>
        public MessageWindowForm GetOpenMessageWindow(string buddyName)
        {
            if (openMessageWindows.TryGetValue(buddyName, out MessageWindowForm window) && !window.IsDisposed)
            {
                return window;
            }
            return null;
        }
        
        private async Task AddNewGroup(string groupName)
        {
            try
            {
                Console.WriteLine($"Attempting to add group: {groupName}");
                await WebSocketManager.AddGroup(groupName);
                Console.WriteLine($"AddGroup request sent for {groupName}");
                // Don't add locally - wait for server to send confirmed buddy list
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error adding group: {ex.Message}");
                MessageBox.Show($"Failed to add group '{groupName}'.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Finds a root group by bare name or by name with a count suffix, and appends it when
        /// missing.
        /// </summary>
        private TreeNode GetOrCreateGroup(TreeView treeView, string groupName)
        {
            TreeNode groupNode = null;
            foreach (TreeNode node in treeView.Nodes)
            {
                if (node.Text == groupName || node.Text.StartsWith(groupName + " ("))
                {
                    groupNode = node;
                    break;
                }
            }

            if (groupNode == null)
            {
                groupNode = new TreeNode(groupName);
                treeView.Nodes.Add(groupNode);
                Console.WriteLine($"Created new group: {groupName}");
            }

            return groupNode;
        }
        



        /// <summary>
        /// Always reads buddyTreeView. The button is visible only on the Online tab and is the
        /// form's AcceptButton, so Enter triggers it too.
        /// </summary>
        private void imButton_Click(object sender, EventArgs e)
        {
            // Check if there's a selected node that is a buddy (not a group)
            if (buddyTreeView.SelectedNode != null && buddyTreeView.SelectedNode.Parent != null)
            {
                // It's a buddy node, so we can open the IM window
                string buddyName = buddyTreeView.SelectedNode.Text.Replace(" (Away)", "");

                OpenMessageWindow(buddyName);
            }
            else
            {
                // Not selected or it's a group name, show error
                MessageBox.Show("Please select a buddy to send an instant message.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        /// <summary>
        /// While away, messages go to the away notification and no chat window is opened. Otherwise
        /// they go to the tabbed form or to a separate window, depending on CombineIMTabs.
        /// </summary>
        public void ReceiveMessage(string from, string message)
        {
            if (InvokeRequired)
            {
                Invoke(new Action(() => ReceiveMessage(from, message)));
                return;
            }

            if (isAway)
            {
                // Add to away notification windows first
                AwayMessageNotification.AddMessageToAwayNotification(from, message);
                
                // Check if away notification is in disable sounds mode (quiet mode)
                var awayNotification = AwayMessageNotification.GetInstance();
                bool isQuietMode = awayNotification != null && awayNotification.DisableSounds;
                
                // Play message received sound only if not in quiet mode
                if (!isQuietMode)
                {
                    SoundPlayer.PlaySound("message_received", Properties.Settings.Default.ReceiveMessageSound);
                }
                
                // Automatically send away message in response, but not to a buddy who is away too,
                // whose message may be its own auto-reply
                if (!string.IsNullOrEmpty(awayMessage) && GetBuddyByScreenname(from)?.AwayStatus != true)
                {
                    // Send away message in background to avoid blocking UI
                    Task.Run(() =>
                    {
                        // Runs on a thread-pool thread. Every incoming message while away, from a
                        // buddy who is not away, triggers one auto-reply to the sender, with HTML
                        // stripped and then %n, %d and %t expanded: the away window tags each
                        // character, so they are whole only then.
                        try
                        {
                            string cleanMessage = AwayMessageForm.ProcessAwayMessageVariables(StripHtmlTags(awayMessage), from);
                            WebSocketManager.SendMessageToBuddy(from, cleanMessage);
                            Console.WriteLine($"Sent away message to {from}: {cleanMessage}");
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($"Failed to send away message to {from}: {ex.Message}");
                        }
                    });
                }
                // The sound at the end of this method is not reached when away. The only sound in
                // that case is the one gated by quiet mode above.
                return; // Don't open chat windows when away
            }

            // Check if we should use combined IM tabs
            if (Properties.Settings.Default.CombineIMTabs)
            {
                // Use consolidated IM form
                TabbedMessageForm tabbedForm = TabbedMessageForm.GetInstance();
                if (!tabbedForm.HasConversation(from))
                {
                    tabbedForm.OpenConversation(from);
                }
                tabbedForm.ReceiveMessage(from, message, false); // Pass false for incoming messages
                tabbedForm.BringToFront();
            }
            else
            {
                // Use the original separate window approach
                // A window created here is registered and titled, and any window is shown (a hidden
                // one again) before the message is appended, so a new window loads its chat history
                // first. A minimized window is then restored and brought to the front.
                if (!openMessageWindows.TryGetValue(from, out MessageWindowForm window) || window.IsDisposed)
                {
                    window = new MessageWindowForm(from);
                    window.FormClosed += (s, args) => openMessageWindows.Remove(from);
                    openMessageWindows[from] = window;

                    // Check online status and update the title accordingly
                    bool isOnline = IsBuddyOnline(from);
                    window.Text = $"{from} - {(isOnline ? "Online" : "Offline")}";
                }
                window.Show();

                // Append message to the window
                window.AppendMessage(from, message, false);

                // If window is minimized, restore it when receiving a message
                if (window.WindowState == FormWindowState.Minimized)
                {
                    window.WindowState = FormWindowState.Normal;
                }
                window.BringToFront();
            }

            // Play message received sound
            SoundPlayer.PlaySound("message_received", Properties.Settings.Default.ReceiveMessageSound);
        }

        /// <summary>
        /// The window is never closed by the user, only hidden. Because base.OnFormClosing is
        /// skipped in that case, FormClosing subscribers do not see user close attempts.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Handle user closing form
            if (e.CloseReason == CloseReason.UserClosing)
            {
                // Hide instead of close
                e.Cancel = true;
                this.Hide();
            }
            else
            {
                base.OnFormClosing(e);
            }
        }


        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);

            // Every move after Load is saved while WindowFormPreferences.IsFormVisible reports
            // true.
            if (!_isFormLoading && WindowFormPreferences.IsFormVisible(this))
            {
                WindowFormPreferences.SaveWindowPosition("BuddyListForm", this);
            }
        }

        /// <summary>
        /// When the form becomes visible at a position that IsFormVisible rejects, it is centred
        /// and that position saved.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);

            // Handle initial visibility (during construction)
            if (Visible && !WindowFormPreferences.IsFormVisible(this))
            {
                CenterToScreen();
                WindowFormPreferences.SaveWindowPosition("BuddyListForm", this);
            }
        }

        /// <summary>
        /// This hides Form.Show instead of overriding it, so the extra check runs only when the
        /// call is made through a BuddyListForm reference. Calls through a Form or Control
        /// reference skip it, and OnVisibleChanged covers that path.
        /// </summary>
        public void Show()
        {
            base.Show();

            // Save position immediately when form is shown
            if (!WindowFormPreferences.IsFormVisible(this))
            {
                CenterToScreen();
                WindowFormPreferences.SaveWindowPosition("BuddyListForm", this);
            }
        }
        public void OpenSetupForm()
        {
            SetupForm setupForm = new SetupForm();
            setupForm.ShowDialog();
        }

        /// <summary>
        /// Returning passes an empty message, which clears awayMessage in memory. The saved
        /// LastAwayMessage setting is left as it is. Cancelling the dialog leaves the status
        /// unchanged.
        /// </summary>
        private void goAwayToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (isAway)
            {
                // Return from away
                SetAwayStatus(false, "");
            }
            else
            {
                // Go away - show the away message form
                AwayMessageForm awayForm = new AwayMessageForm(awayMessage, false);
                if (awayForm.ShowDialog() == DialogResult.OK)
                {
                    awayMessage = awayForm.AwayMessage;
                    SetAwayStatus(true, awayMessage);
                }
            }
        }

        private void showAwayNotificationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Only allow showing the away notification when away
            if (isAway)
            {
                var awayWindow = AwayMessageNotification.GetInstance();
                // Does nothing when not away, or when the notification window is missing, disposed
                // or already visible.
                if (awayWindow != null && !awayWindow.IsDisposed && !awayWindow.Visible)
                {
                    awayWindow.Show();
                    awayWindow.BringToFront();
                    
                    // Update menu visibility since window is now showing
                    UpdateAwayNotificationMenuVisibility();
                }
            }
        }

        /// <summary>
        /// The menu item shows only while away and while the notification window exists but is
        /// hidden. The tray menu is updated in either case.
        /// </summary>
        public void UpdateAwayNotificationMenuVisibility()
        {
            Console.WriteLine($"UpdateAwayNotificationMenuVisibility called - isAway: {isAway}");
            
            if (isAway)
            {
                // Always check the singleton instance
                var awayWindow = AwayMessageNotification.GetInstance();
                bool windowExists = awayWindow != null && !awayWindow.IsDisposed;
                bool windowIsVisible = windowExists && awayWindow.Visible;
                bool shouldShowMenu = windowExists && !windowIsVisible;
                
                Console.WriteLine($"Away instance exists: {windowExists}, window visible: {windowIsVisible}, should show menu: {shouldShowMenu}");
                
                showAwayNotificationToolStripMenuItem.Visible = shouldShowMenu;
            }
            else
            {
                // Hide when not away
                showAwayNotificationToolStripMenuItem.Visible = false;
            }
            
            // Also update the system tray menu
            LoginForm.UpdateTrayMenuAwayNotificationVisibility();
        }

        private async void signOffToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Close all message windows first
            var windowsToClose = new List<MessageWindowForm>(openMessageWindows.Values);
            // Same copy-before-close rule as in CloseAllMessageWindows: closing a window removes
            // it from openMessageWindows.
            foreach (var window in windowsToClose)
            {
                try
                {
                    if (!window.IsDisposed)
                    {
                        window.Close();
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error closing message window: " + ex.Message);
                }
            }

            // Clear the message window collection
            openMessageWindows.Clear();

            // Call the LoginForm signout method
            await LoginForm.SignOut();
        }

        /// <summary>
        /// Closes all open message windows
        /// </summary>
        public void CloseAllMessageWindows()
        {
            // Iterates a copy because each Close raises FormClosed, whose handler removes the
            // entry from openMessageWindows. Enumerating the dictionary itself would throw. Clear
            // afterwards also drops entries for windows that were already disposed.
            var windowsToClose = new List<MessageWindowForm>(openMessageWindows.Values);
            foreach (var window in windowsToClose)
            {
                try
                {
                    if (!window.IsDisposed)
                    {
                        window.Close();
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error closing message window: " + ex.Message);
                }
            }
            openMessageWindows.Clear();
        }

        private void setAwayMessageToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // Open the away message form to edit the message and away status
            AwayMessageForm awayForm = new AwayMessageForm(awayMessage, isAway);
            // The dialog's IsAway value decides the new status, so this path can go away, stay
            // away with a new message, or return.
            if (awayForm.ShowDialog() == DialogResult.OK)
            {
                awayMessage = awayForm.AwayMessage;
                // Update away status based on the checkbox selection
                SetAwayStatus(awayForm.IsAway, awayMessage);
            }
        }

        /// <summary>
        /// The new value is saved at once, so it survives a restart without further action.
        /// </summary>
        private void muteNotificationsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Toggle the mute notifications setting
            Properties.Settings.Default.MuteNotifications = !Properties.Settings.Default.MuteNotifications;
            Properties.Settings.Default.Save();
            
            // Update the menu item checked state
            UpdateMuteNotificationsMenuState();
        }

        private void UpdateMuteNotificationsMenuState()
        {
            // Check the menu item if notifications are muted
            muteNotificationsToolStripMenuItem.Checked = Properties.Settings.Default.MuteNotifications;
        }

        private void setupToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenSetupForm();
        }

        /// <summary>
        /// Local state, the saved message and the UI change before the server call. A failed send
        /// leaves the client in the new state. An empty message is never written to
        /// LastAwayMessage.
        /// </summary>
        public async void SetAwayStatus(bool away, string message)
        {
            isAway = away;
            awayMessage = message;
            
            // Save the away message if going away and message is not empty
            if (away && !string.IsNullOrEmpty(message))
            {
                Properties.Settings.Default.LastAwayMessage = message;
                Properties.Settings.Default.Save();
            }

            // Update UI to reflect away status
            if (away)
            {
                this.Text = "Retro IM - Buddy List - Away";
                goAwayToolStripMenuItem.Text = "Return from Away";
                
                // Show away notification window
                AwayMessageNotification.ShowAwayNotification(message);
                
                // Update away notification menu visibility
                UpdateAwayNotificationMenuVisibility();
            }
            else
            {
                this.Text = "Retro IM - Buddy List";
                goAwayToolStripMenuItem.Text = "Go Away";
                
                // Hide away notification window
                AwayMessageNotification.HideAwayNotification();
                
                // Hide away notification menu
                showAwayNotificationToolStripMenuItem.Visible = false;
            }
            
            // Send away status to server (handle failures gracefully)
            try
            {
                await WebSocketManager.SendAwayStatus(away, message);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Failed to send away status to server: {ex.Message}");
                // Continue with local away status even if server update fails
            }
        }

        public bool IsAway => isAway;
        public string CurrentAwayMessage => awayMessage;
        
        /// <summary>
        /// Gets a buddy by screenname from the current buddy list
        /// </summary>
        /// <param name="screenname">The screenname to search for</param>
        /// <returns>The Buddy object if found, otherwise null</returns>
        public Buddy GetBuddyByScreenname(string screenname)
        {
            if (Globals.PendingBuddyListUpdate == null)
                return null;
                
            foreach (var group in Globals.PendingBuddyListUpdate)
            {
                var buddy = group.Buddies?.FirstOrDefault(b => 
                    string.Equals(b.Screenname, screenname, StringComparison.OrdinalIgnoreCase));
                if (buddy != null)
                    return buddy;
            }
            
            return null;
        }

        /// <summary>
        /// Groups all existing separate message windows into the consolidated IM window
        /// </summary>
        public void GroupExistingWindowsIntoTabs()
        {
            if (openMessageWindows.Count == 0) return;

            // Get the position of the first IM window to use for saving
            MessageWindowForm firstWindow = null;
            foreach (var window in openMessageWindows.Values)
            {
                if (!window.IsDisposed && window.Visible)
                {
                    firstWindow = window;
                    break;
                }
            }

            // Save the position of the first window before we start converting
            if (firstWindow != null)
            {
                WindowFormPreferences.SaveWindowPosition("LastIMWindowPosition", firstWindow);
            }

            TabbedMessageForm tabbedForm = TabbedMessageForm.GetInstance();

            // Move all existing conversations to the tabbed window
            // Hide individual windows BEFORE creating tabs to prevent flicker
            var conversations = new List<KeyValuePair<string, MessageWindowForm>>(openMessageWindows);
            
            // Iterates a copy of the dictionary. Windows are hidden, not closed, so they stay in
            // openMessageWindows and SplitTabsIntoIndividualWindows can show the same instances
            // again. Hidden or disposed windows are left out.
            foreach (var kvp in conversations)
            {
                string buddyName = kvp.Key;
                MessageWindowForm window = kvp.Value;
                
                if (!window.IsDisposed && window.Visible)
                {
                    // Hide the old window first to prevent flicker
                    window.Hide();
                    tabbedForm.OpenConversation(buddyName);
                }
            }
            
            // Show the tabbed form only after all tabs are created
            if (tabbedForm.HasAnyConversations())
            {
                tabbedForm.Show();
                tabbedForm.BringToFront();
            }
        }

        /// <summary>
        /// OpenMessageWindow honours CombineIMTabs. This must run after that setting is off, or
        /// each conversation goes back into the tabbed form instead of its own window.
        /// </summary>
        public void SplitTabsIntoIndividualWindows()
        {
            // Get the combined IM form and extract all conversations
            TabbedMessageForm tabbedForm = TabbedMessageForm.GetInstance();
            if (tabbedForm == null || !tabbedForm.Visible)
                return;

            // Save the position of the current tabbed IM window BEFORE we hide it
            WindowFormPreferences.SaveWindowPosition("LastIMWindowPosition", tabbedForm);

            // Get all conversation names from the tabbed form
            var conversationNames = tabbedForm.GetAllConversationNames();
            
            // Hide the tabbed form instead of closing it (preserves state for re-grouping)
            tabbedForm.Hide();
            
            // Open each conversation in its own window
            foreach (string buddyName in conversationNames)
            {
                // Check if there's already an individual window for this buddy
                if (openMessageWindows.TryGetValue(buddyName, out MessageWindowForm existingWindow))
                {
                    if (!existingWindow.IsDisposed)
                    {
                        // Window exists and is not disposed, just show it
                        existingWindow.Show();
                        existingWindow.BringToFront();
                    }
                }
                else
                {
                    // No existing window, create a new one
                    OpenMessageWindow(buddyName);
                }
            }
            
            // Close all conversations in the tabbed form to clean up. That also drops each buddy's
            // window reference, so the windows shown above are registered again after it.
            var splitWindows = GetAllOpenMessageWindows();
            tabbedForm.CloseAllConversations();
            foreach (var splitWindow in splitWindows)
            {
                openMessageWindows[splitWindow.Key] = splitWindow.Value;
            }
        }
        
        /// <summary>
        /// Removes a message window reference from the dictionary
        /// </summary>
        /// <param name="buddyName">The name of the buddy whose window reference should be removed</param>
        public void RemoveMessageWindowReference(string buddyName)
        {
            if (openMessageWindows.ContainsKey(buddyName))
            {
                openMessageWindows.Remove(buddyName);
            }
        }

        /// <summary>
        /// Gets all currently open message windows
        /// </summary>
        public Dictionary<string, MessageWindowForm> GetAllOpenMessageWindows()
        {
            // This is a shallow copy built with the default comparer, so lookups in it are
            // case-sensitive, unlike openMessageWindows.
            return new Dictionary<string, MessageWindowForm>(openMessageWindows);
        }

        private string StripHtmlTags(string html)
        {
            if (string.IsNullOrEmpty(html))
                return html;
            
            try
            {
                // Use case-insensitive search for finding the BODY content
                int bodyStart = html.IndexOf("<BODY>", StringComparison.OrdinalIgnoreCase);
                int bodyEnd = html.IndexOf("</BODY>", StringComparison.OrdinalIgnoreCase);
                
                string textContent = html;
                
                // If </BODY> comes before <BODY>, the length is negative and Substring throws. The
                // catch then strips tags from the whole string instead.
                if (bodyStart != -1 && bodyEnd != -1)
                {
                    bodyStart += 6; // Length of "<BODY>"
                    textContent = html.Substring(bodyStart, bodyEnd - bodyStart);
                }
                
                // Remove inner HTML tags, decode the entities that escape the text and clean up
                // whitespace
                string cleanText = System.Net.WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(textContent, "<[^>]*>", string.Empty));
                // Collapses runs of whitespace, newlines included, to one space. For example,
                // "Hi\n  there" becomes "Hi there".
                cleanText = System.Text.RegularExpressions.Regex.Replace(cleanText, @"\s+", " ").Trim();
                
                return cleanText;
            }
            catch
            {
                // If parsing fails, just remove all HTML tags
                return System.Text.RegularExpressions.Regex.Replace(html, "<[^>]*>", string.Empty).Trim();
            }
        }

        /// <summary>
        /// Handles typing indicator from a buddy
        /// </summary>
        public void HandleTypingIndicator(string from, bool typing)
        {
            try
            {
                // Look for open windows for this buddy
                foreach (var form in Application.OpenForms)
                {
                    if (form is MessageWindowForm msgForm)
                    {
                        // Check if this window is for the same buddy
                        // We need to access the private buddyName field
                        var buddyNameField = typeof(MessageWindowForm).GetField("buddyName", 
                            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                        
                        // The private field is found by name. If "buddyName" is renamed in
                        // MessageWindowForm, GetField returns null and typing indicators are
                        // dropped without any error. Only separate MessageWindowForm instances are
                        // reached here, hidden ones included.
                        if (buddyNameField != null)
                        {
                            var windowBuddyName = buddyNameField.GetValue(msgForm) as string;
                            if (windowBuddyName != null && windowBuddyName.Equals(from, StringComparison.OrdinalIgnoreCase))
                            {
                                msgForm.HandleTypingIndicator(from, typing);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error handling typing indicator in BuddyListForm: {ex.Message}");
            }
        }

        /// <summary>
        /// Needed because the designer sets OwnerDrawFixed. The selected tab is bold, and in light
        /// mode it is white with a black outline.
        /// </summary>
        private void tabControl_DrawItem(object sender, DrawItemEventArgs e)
        {
            Graphics g = e.Graphics;
            TabPage page = tabControl.TabPages[e.Index];
            using StringFormat format = new StringFormat();
            format.Alignment = StringAlignment.Center;
            format.LineAlignment = StringAlignment.Center;

            if (tabControl.SelectedIndex == e.Index)
            {
                if (DarkMode.IsEnabled)
                {
                    using (var brush = new SolidBrush(DarkMode.DarkTabSelectedBackColor)) g.FillRectangle(brush, e.Bounds);
                    using (var font = new Font(page.Font, FontStyle.Bold)) using (var brush = new SolidBrush(DarkMode.DarkTabSelectedForeColor)) g.DrawString(page.Text, font, brush, e.Bounds, format);
                    return;
                }

                g.FillRectangle(Brushes.White, e.Bounds);
                g.DrawRectangle(Pens.Black, new Rectangle(e.Bounds.X, e.Bounds.Y, e.Bounds.Width - 1, e.Bounds.Height - 1));
                using (var font = new Font(page.Font, FontStyle.Bold)) g.DrawString(page.Text, font, Brushes.Black, e.Bounds, format);
                return;
            }

            if (DarkMode.IsEnabled)
            {
                using (var brush = new SolidBrush(DarkMode.DarkTabUnselectedBackColor)) g.FillRectangle(brush, e.Bounds);
                using (var font = new Font(page.Font, FontStyle.Regular)) using (var brush = new SolidBrush(DarkMode.DarkTabUnselectedForeColor)) g.DrawString(page.Text, font, brush, e.Bounds, format);
                return;
            }

            using (var brush = new SolidBrush(page.BackColor)) g.FillRectangle(brush, e.Bounds);
            using (var font = new Font(page.Font, FontStyle.Regular)) g.DrawString(page.Text, font, Brushes.Black, e.Bounds, format);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BuddyListForm));
            this.tabControl = new DarkModeTabControl();
            this.tabOnline = new System.Windows.Forms.TabPage();
            this.buddyTreeView = new System.Windows.Forms.TreeView();
            this.tabListSetup = new System.Windows.Forms.TabPage();
            this.listSetupTreeView = new System.Windows.Forms.TreeView();
            this.imButton = new System.Windows.Forms.Button();
            this.addButton = new System.Windows.Forms.Button();
            this.removeButton = new System.Windows.Forms.Button();
            this.addGroupButton = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.myRetroIMToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.goAwayToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showAwayNotificationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.signOffToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.optionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.setAwayMessageToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.muteNotificationsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.setupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tabControl.SuspendLayout();
            this.tabOnline.SuspendLayout();
            this.tabListSetup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabOnline);
            this.tabControl.Controls.Add(this.tabListSetup);
            this.tabControl.Appearance = System.Windows.Forms.TabAppearance.FlatButtons;
            this.tabControl.DrawMode = System.Windows.Forms.TabDrawMode.OwnerDrawFixed;
            this.tabControl.HotTrack = true;
            this.tabControl.ItemSize = new System.Drawing.Size(85, 23);
            this.tabControl.Location = new System.Drawing.Point(12, 228);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(276, 304);
            this.tabControl.SizeMode = System.Windows.Forms.TabSizeMode.Fixed;
            this.tabControl.TabIndex = 0;
            this.tabControl.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.tabControl_DrawItem);
            // 
            // tabOnline
            // 
            this.tabOnline.Controls.Add(this.buddyTreeView);
            this.tabOnline.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.tabOnline.Location = new System.Drawing.Point(4, 22);
            this.tabOnline.Name = "tabOnline";
            this.tabOnline.Padding = new System.Windows.Forms.Padding(3);
            this.tabOnline.Size = new System.Drawing.Size(268, 278);
            this.tabOnline.TabIndex = 0;
            this.tabOnline.Text = "Online";
            this.tabOnline.UseVisualStyleBackColor = true;
            // 
            // buddyTreeView
            // 
            this.buddyTreeView.Font = new System.Drawing.Font("Times New Roman", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buddyTreeView.HotTracking = true;
            this.buddyTreeView.LabelEdit = true;
            this.buddyTreeView.Location = new System.Drawing.Point(6, 6);
            this.buddyTreeView.Name = "buddyTreeView";
            this.buddyTreeView.ShowNodeToolTips = true;
            this.buddyTreeView.ShowRootLines = false;
            this.buddyTreeView.Size = new System.Drawing.Size(258, 285);
            this.buddyTreeView.TabIndex = 0;
            this.buddyTreeView.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.buddyTreeView_AfterLabelEdit);
            this.buddyTreeView.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.buddyTreeView_NodeMouseDoubleClick);
            // 
            // tabListSetup
            // 
            this.tabListSetup.Controls.Add(this.listSetupTreeView);
            this.tabListSetup.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.tabListSetup.Location = new System.Drawing.Point(4, 22);
            this.tabListSetup.Name = "tabListSetup";
            this.tabListSetup.Padding = new System.Windows.Forms.Padding(3);
            this.tabListSetup.Size = new System.Drawing.Size(268, 299);
            this.tabListSetup.TabIndex = 1;
            this.tabListSetup.Text = "List Setup";
            this.tabListSetup.UseVisualStyleBackColor = true;
            // 
            // listSetupTreeView
            // 
            this.listSetupTreeView.Font = new System.Drawing.Font("Times New Roman", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.listSetupTreeView.HotTracking = true;
            this.listSetupTreeView.LabelEdit = true;
            this.listSetupTreeView.Location = new System.Drawing.Point(6, 6);
            this.listSetupTreeView.Name = "listSetupTreeView";
            this.listSetupTreeView.ShowRootLines = false;
            this.listSetupTreeView.Size = new System.Drawing.Size(258, 285);
            this.listSetupTreeView.TabIndex = 1;
            this.listSetupTreeView.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.listSetupTreeView_AfterLabelEdit);
            // 
            // imButton
            // 
            this.imButton.Location = new System.Drawing.Point(22, 534);
            this.imButton.Name = "imButton";
            this.imButton.Size = new System.Drawing.Size(258, 64);
            this.imButton.TabIndex = 1;
            this.imButton.Text = "IM";
            this.imButton.UseVisualStyleBackColor = true;
            this.imButton.Click += new System.EventHandler(this.imButton_Click);
            // 
            // addButton
            // 
            this.addButton.Location = new System.Drawing.Point(22, 538);
            this.addButton.Name = "addButton";
            this.addButton.Size = new System.Drawing.Size(80, 50);
            this.addButton.TabIndex = 5;
            this.addButton.Text = "Add Buddy";
            this.addButton.UseVisualStyleBackColor = true;
            this.addButton.Click += new System.EventHandler(this.addButton_Click);
            // 
            // removeButton
            // 
            this.removeButton.Location = new System.Drawing.Point(194, 538);
            this.removeButton.Name = "removeButton";
            this.removeButton.Size = new System.Drawing.Size(80, 50);
            this.removeButton.TabIndex = 7;
            this.removeButton.Text = "Remove";
            this.removeButton.UseVisualStyleBackColor = true;
            this.removeButton.Click += new System.EventHandler(this.removeButton_Click);
            // 
            // addGroupButton
            // 
            this.addGroupButton.Location = new System.Drawing.Point(108, 538);
            this.addGroupButton.Name = "addGroupButton";
            this.addGroupButton.Size = new System.Drawing.Size(80, 50);
            this.addGroupButton.TabIndex = 6;
            this.addGroupButton.Text = "Add Group";
            this.addGroupButton.UseVisualStyleBackColor = true;
            this.addGroupButton.Click += new System.EventHandler(this.addGroupButton_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.pictureBox1.Image = global::RetroInstantMessenger.Properties.Resources.cage;
            this.pictureBox1.Location = new System.Drawing.Point(0, 24);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(300, 200);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 9;
            this.pictureBox1.TabStop = false;
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.myRetroIMToolStripMenuItem,
            this.optionsToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(300, 24);
            this.menuStrip1.TabIndex = 10;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // myRetroIMToolStripMenuItem
            // 
            this.myRetroIMToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.goAwayToolStripMenuItem,
            this.showAwayNotificationToolStripMenuItem,
            this.signOffToolStripMenuItem});
            this.myRetroIMToolStripMenuItem.Name = "myRetroIMToolStripMenuItem";
            this.myRetroIMToolStripMenuItem.Size = new System.Drawing.Size(84, 20);
            this.myRetroIMToolStripMenuItem.Text = "My Retro IM";
            // 
            // goAwayToolStripMenuItem
            // 
            this.goAwayToolStripMenuItem.Name = "goAwayToolStripMenuItem";
            this.goAwayToolStripMenuItem.Size = new System.Drawing.Size(121, 22);
            this.goAwayToolStripMenuItem.Text = "Go Away";
            this.goAwayToolStripMenuItem.Click += new System.EventHandler(this.goAwayToolStripMenuItem_Click);
            // 
            // showAwayNotificationToolStripMenuItem
            // 
            this.showAwayNotificationToolStripMenuItem.Name = "showAwayNotificationToolStripMenuItem";
            this.showAwayNotificationToolStripMenuItem.Size = new System.Drawing.Size(200, 22);
            this.showAwayNotificationToolStripMenuItem.Text = "Show Away Notification";
            this.showAwayNotificationToolStripMenuItem.Click += new System.EventHandler(this.showAwayNotificationToolStripMenuItem_Click);
            // 
            // signOffToolStripMenuItem
            // 
            this.signOffToolStripMenuItem.Name = "signOffToolStripMenuItem";
            this.signOffToolStripMenuItem.Size = new System.Drawing.Size(121, 22);
            this.signOffToolStripMenuItem.Text = "Sign Off";
            this.signOffToolStripMenuItem.Click += new System.EventHandler(this.signOffToolStripMenuItem_Click);
            // 
            // optionsToolStripMenuItem
            // 
            this.optionsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.setAwayMessageToolStripMenuItem1,
            this.muteNotificationsToolStripMenuItem,
            this.setupToolStripMenuItem});
            this.optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
            this.optionsToolStripMenuItem.Size = new System.Drawing.Size(61, 20);
            this.optionsToolStripMenuItem.Text = "Options";
            // 
            // setAwayMessageToolStripMenuItem1
            // 
            this.setAwayMessageToolStripMenuItem1.Name = "setAwayMessageToolStripMenuItem1";
            this.setAwayMessageToolStripMenuItem1.Size = new System.Drawing.Size(171, 22);
            this.setAwayMessageToolStripMenuItem1.Text = "Set Away Message";
            this.setAwayMessageToolStripMenuItem1.Click += new System.EventHandler(this.setAwayMessageToolStripMenuItem1_Click);
            // 
            // muteNotificationsToolStripMenuItem
            // 
            this.muteNotificationsToolStripMenuItem.Name = "muteNotificationsToolStripMenuItem";
            this.muteNotificationsToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.muteNotificationsToolStripMenuItem.Text = "Mute Notifications";
            this.muteNotificationsToolStripMenuItem.Click += new System.EventHandler(this.muteNotificationsToolStripMenuItem_Click);
            // 
            // setupToolStripMenuItem
            // 
            this.setupToolStripMenuItem.Name = "setupToolStripMenuItem";
            this.setupToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.setupToolStripMenuItem.Text = "Setup";
            this.setupToolStripMenuItem.Click += new System.EventHandler(this.setupToolStripMenuItem_Click);
            // 
            // BuddyListForm
            // 
            this.AcceptButton = this.imButton;
            this.ClientSize = new System.Drawing.Size(300, 611);
            this.Controls.Add(this.removeButton);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.addButton);
            this.Controls.Add(this.imButton);
            this.Controls.Add(this.addGroupButton);
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.menuStrip1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.MaximizeBox = false;
            this.MinimizeBox = true;
            this.Name = "BuddyListForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Retro IM - Buddy List";
            this.Load += new System.EventHandler(this.BuddyListForm_Load);
            this.tabControl.ResumeLayout(false);
            this.tabOnline.ResumeLayout(false);
            this.tabListSetup.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TreeView buddyTreeView;
        private DarkModeTabControl tabControl;
        private System.Windows.Forms.TabPage tabOnline;
        private System.Windows.Forms.TabPage tabListSetup;
        private System.Windows.Forms.Button imButton;
        private System.Windows.Forms.TreeView listSetupTreeView;
        private System.Windows.Forms.Button addButton;
        private System.Windows.Forms.Button removeButton;
        private System.Windows.Forms.Button addGroupButton;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem myRetroIMToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem optionsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem setAwayMessageToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem muteNotificationsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem setupToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem goAwayToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem showAwayNotificationToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem signOffToolStripMenuItem;
    }
}
