/*
 * Holds a dashboard's item view models and lets the user select, move and resize them on a bounded
 * grid while in edit mode, recording each finished gesture as an undoable step. Construction
 * builds one child view model per supported model item, and under it a channel view model for each
 * channel key the data server can resolve. Move and resize calls act on the current selection or
 * on a list that an action passes in; they first test every item to narrow the delta, then apply
 * it. A gesture runs as BeginEditAction, then live Move or Resize calls, then EndAction, which
 * hands a MoveAction, ResizeAction or CloseAction to UndoHistory. Those nested actions keep their
 * own copy of the selection and replay their stored offsets through the same public methods,
 * negated for undo.
 */
namespace EldaRix.UX.DashboardView
{
    public class DashboardViewModel : EldaRix.ViewModel.ViewModelBase
    {
#region members and properties
        /// <summary>
        /// Supplies GridWidth and GridHeight, which bound the right and bottom edges when resizing
        /// and moving, and the item list that createitems reads.
        /// </summary>
        protected DashboardModel m_model;
        /// <summary>
        /// Source of virtual ECUs for channel lookup; it is also handed to each item view model.
        /// </summary>
        protected EldaRix.VirtualECUManagement.IVirtualECUServer m_dataserver;
        /// <summary>
        /// PreItemSelect refuses every selection while this is false; the constructor sets it to
        /// true.
        /// </summary>
        protected bool m_iseditmode;

        /// <summary>
        /// Ordered selection. Its first entry is the reference item whose edge BeginEditAction
        /// saves and EndAction measures, so a recorded offset comes from that item alone.
        /// </summary>
        protected System.Collections.Generic.LinkedList<DashboardItemViewModel> m_selecteditems;
        /// <summary>
        /// Kind of gesture in progress. EndAction resets it to None, and BeginEditAction ignores a
        /// call that repeats the current kind, so the saved start position is kept.
        /// </summary>
        protected DashboardItemEditAction m_currentaction;
        /// <summary>
        /// Edge position of the first selected item when the current gesture began; which edges
        /// supply X and Y depends on the kind, as set out in BeginEditAction.
        /// </summary>
        protected System.Windows.Point m_startactionposition;

        /// <summary>
        /// Setting either grid size changes the limits that resizeright, resizebottom and move use
        /// on their next call; items already beyond a new limit are not moved by the setter.
        /// </summary>
        public double GridWidth { get { return m_model.GridWidth; } set { m_model.GridWidth = value; NotifyPropertyChanged("GridWidth"); } }
        public double GridHeight { get { return m_model.GridHeight; } set { m_model.GridHeight = value; NotifyPropertyChanged("GridHeight"); } }
        public bool IsEditMode { get { return m_iseditmode; } set { m_iseditmode = value; NotifyPropertyChanged("IsEditMode"); } }
#endregion

#region construction
        /// <summary>
        /// Both arguments are required, and a null one throws before any state is set. The fields
        /// are assigned before createitems, because the item view models and GetUserItemModel read
        /// m_dataserver.
        /// </summary>
        public DashboardViewModel(DashboardModel model, EldaRix.VirtualECUManagement.IVirtualECUServer dataserver)
        {
            if (model == null || dataserver == null)
                throw new System.Exception("DashboardViewModel() - with null model or dataserver.");

            m_model = model;
            m_dataserver = dataserver;

            m_selecteditems = new System.Collections.Generic.LinkedList<DashboardItemViewModel>();

            // A new dashboard opens in edit mode, so items can be selected and dragged at once.
            m_iseditmode = true;

            createitems();
        }

        /// <summary>
        /// Replaces Children with a fresh collection built from the model's item list, in list
        /// order. Items whose type is neither RealtimeValue nor RealtimeValueList get no view
        /// model, and their channel keys are not read.
        /// </summary>
        protected void createitems()
        {
                var item = m_model.Items.First;

                Children = new System.Collections.ObjectModel.ObservableCollection<EldaRix.ViewModel.ViewModelBase>();

                while (item != null)
                {
                    DashboardItemViewModel itemvm = null;
                    switch (item.Value.ItemType)
                    {
                        case DashboardItemType.RealtimeValue:
                            itemvm = new DashboardRealtimeValueItemViewModel(item.Value, this, m_dataserver);
                            break;
                        case DashboardItemType.RealtimeValueList:
                            itemvm = new DashboardRealtimeValueListItemViewModel(item.Value, this, m_dataserver);
                            break;
                        default:
                            break;
                    }

                    if (itemvm != null)
                    {
                        Children.Add(itemvm);

                        // Each channel key is looked up as an External user item on the device the
                        // key names. Keys that resolve to null are skipped, so an item can end up
                        // with fewer channel children than it has keys.
                        var channel = item.Value.ChannelKeys.First;

                        while (channel != null)
                        {
                            EldaRix.EC3.DataModel.UserItemModel m = GetUserItemModel(channel.Value.Device, EldaRix.VirtualECUManagement.VirtualECUType.External, channel.Value.Key);
                            if (m != null)
                            {
                                EldaRix.ViewModel.EC3.ChannelViewModel vm = new EldaRix.ViewModel.EC3.ChannelViewModel(m);
                                
                                if (vm != null)
                                    itemvm.Children.Add(vm);
                            }

                            channel = channel.Next;
                        }
                    }

                    item = item.Next;
                }
        }

        /// <summary>
        /// Returns null when the server has no virtual ECU for the source key and type. Otherwise
        /// it returns whatever that ECU's AddUserItem gives for the item key with a second argument
        /// of 0.
        /// </summary>
        public EldaRix.EC3.DataModel.UserItemModel GetUserItemModel(string sourcekey, EldaRix.VirtualECUManagement.VirtualECUType sourcetype, string itemkey)
        {
            var virtualecu = m_dataserver.GetVirtualECU(sourcekey, sourcetype);

            if (virtualecu == null)
                return null;

            return virtualecu.AddUserItem(itemkey, 0);
        }
#endregion

#region selection
        /// <summary>
        /// Clears every child's state, then starts a new, empty selection list. The old list object
        /// is replaced rather than emptied, so a list already handed elsewhere keeps its entries.
        /// </summary>
        public void ClearAllItemStates()
        {
            for (int i = 0; i < Children.Count; i++)
            {
                var item = Children[i] as DashboardItemViewModel;
                item.ClearState();
            }

            m_selecteditems = new System.Collections.Generic.LinkedList<DashboardItemViewModel>();
        }

        /// <summary>
        /// Before an item highlights, every other highlighted child has its state cleared, so at
        /// most one stays highlighted through this path. The answer is always true.
        /// </summary>
        public bool CanItemHighlight(DashboardItemViewModel item)
        {
            for (int i = 0; i < Children.Count; i++)
            {
                var child = Children[i] as DashboardItemViewModel;
                if ((child != item) && child.IsHighlighted.Value)
                    child.ClearState();
            }
            return true;
        }

        /// <summary>
        /// Outside edit mode nothing can be selected. A single select clears the previous selection
        /// first; a multi select appends, and an item already selected is not added again.
        /// </summary>
        public bool PreItemSelect(DashboardItemViewModel item, bool multiselect)
        {
            if (IsEditMode == false) return false;

            if (multiselect == false)
                ClearAllItemStates();

            // A null item with single select still clears the earlier selection, leaves it empty
            // and returns true.
            if (item != null && m_selecteditems.Contains(item) == false)
                m_selecteditems.AddLast(item);

            return true;
        }

        /// <summary>
        /// The item argument is not read: every item gets highlighting plus resizing on all four
        /// edges.
        /// </summary>
        public DashboardItemAdornerPanelEditMode GetSelectionModeForItem(DashboardItemViewModel item)
        {
            return DashboardItemAdornerPanelEditMode.Highlight | DashboardItemAdornerPanelEditMode.ResizeTop | DashboardItemAdornerPanelEditMode.ResizeLeft |
                DashboardItemAdornerPanelEditMode.ResizeRight | DashboardItemAdornerPanelEditMode.ResizeBottom;
        }
#endregion


#region resizing
        /// <summary>
        /// Acts on the current selection; ResizeAction calls the overload below with its own saved
        /// list.
        /// </summary>
        public void ResizeTopEdge(double delta)
        {
            ResizeTopEdge(m_selecteditems, delta);
        }

        /// <summary>
        /// Works in two passes over the list. The test pass lets each item narrow delta so that its
        /// top edge stays between 0 and one unit above its bottom edge; the apply pass then moves
        /// every top edge by the narrowed delta. Example: items with Y1 10, Y2 30 and Y1 5, Y2 12,
        /// and delta +8. The first item allows 8; the second cuts it to 6, because 13 exceeds its
        /// limit of 11. Both tops then move down by 6. A null or empty list changes nothing.
        /// </summary>
        public void ResizeTopEdge(System.Collections.Generic.LinkedList<DashboardItemViewModel> selecteditems, double delta)
        {
            if (selecteditems == null) return;
            if (selecteditems.Count == 0) return;

            {
                var item = selecteditems.First;
                while (item != null)
                {
                    resizetop(item.Value, ref delta, true);
                    item = item.Next;
                }
            }

            // When the test pass has brought delta to zero, no edge moves.
            if (delta == 0)
                return;

            {
                var item = selecteditems.First;
                while (item != null)
                {
                    resizetop(item.Value, ref delta, false);
                    item = item.Next;
                }
            }
        }

        public void ResizeLeftEdge(double delta)
        {
            ResizeLeftEdge(m_selecteditems, delta);
        }

        /// <summary>
        /// Uses the same two passes as ResizeTopEdge, but on X1. Each left edge stays between 0 and
        /// one unit left of its right edge, and all left edges move by the narrowed delta.
        /// </summary>
        public void ResizeLeftEdge(System.Collections.Generic.LinkedList<DashboardItemViewModel> selecteditems, double delta)
        {
            if (selecteditems == null) return;
            if (selecteditems.Count == 0) return;

            {
                var item = selecteditems.First;
                while (item != null)
                {
                    resizeleft(item.Value, ref delta, true);
                    item = item.Next;
                }
            }

            if (delta == 0)
                return;

            {
                var item = selecteditems.First;
                while (item != null)
                {
                    resizeleft(item.Value, ref delta, false);
                    item = item.Next;
                }
            }
        }

        public void ResizeRightEdge(double delta)
        {
            ResizeRightEdge(m_selecteditems, delta);
        }

        /// <summary>
        /// Two passes on X2, keeping each right edge at least one unit right of its left edge and
        /// at most GridWidth. Example: X1 4, X2 10, GridWidth 12 and delta +5 give a new edge of
        /// 15. That is clamped to 12, so delta becomes 2.
        /// </summary>
        public void ResizeRightEdge(System.Collections.Generic.LinkedList<DashboardItemViewModel> selecteditems, double delta)
        {
            if (selecteditems == null) return;
            if (selecteditems.Count == 0) return;

            {
                var item = selecteditems.First;
                while (item != null)
                {
                    resizeright(item.Value, ref delta, true);
                    item = item.Next;
                }
            }

            if (delta == 0)
                return;
            {
                var item = selecteditems.First;
                while (item != null)
                {
                    resizeright(item.Value, ref delta, false);
                    item = item.Next;
                }
            }
        }

        public void ResizeBottomEdge(double delta)
        {
            ResizeBottomEdge(m_selecteditems, delta);
        }

        /// <summary>
        /// Two passes on Y2, keeping each bottom edge at least one unit below its top edge and at
        /// most GridHeight. Example: Y1 8, Y2 10 and delta -6 give 4. That is raised to 9, so delta
        /// becomes -1.
        /// </summary>
        public void ResizeBottomEdge(System.Collections.Generic.LinkedList<DashboardItemViewModel> selecteditems, double delta)
        {
            if (selecteditems == null) return;
            if (selecteditems.Count == 0) return;

            {
                var item = selecteditems.First;
                while (item != null)
                {
                    resizebottom(item.Value, ref delta, true);
                    item = item.Next;
                }
            }

            if (delta == 0)
                return;

            {
                var item = selecteditems.First;
                while (item != null)
                {
                    resizebottom(item.Value, ref delta, false);
                    item = item.Next;
                }
            }
        }
#endregion

#region action history

        /// <summary>
        /// Call this at the start of a gesture, with a non-empty selection, to save the first
        /// selected item's edge for this kind. Move and the resizes that drag the top or left save
        /// X1,Y1; ResizeRight and ResizeTopRight save X2,Y1; ResizeBottom and ResizeBottomLeft save
        /// X1,Y2; ResizeBottomRight saves X2,Y2. Any other kind, such as Close, only sets the
        /// current action.
        /// </summary>
        public void BeginEditAction(DashboardItemEditAction action)
        {
            // Repeated calls for the same kind, such as one per drag step, keep the first start
            // position.
            if (m_currentaction == action)
                return;

            m_currentaction = action;

            switch (m_currentaction)
            {
                case DashboardItemEditAction.Move:
                    m_startactionposition = new System.Windows.Point(m_selecteditems.First.Value.X1.Value, m_selecteditems.First.Value.Y1.Value);
                    break;
                case DashboardItemEditAction.ResizeTop:
                case DashboardItemEditAction.ResizeLeft:
                case DashboardItemEditAction.ResizeTopLeft:
                    m_startactionposition = new System.Windows.Point(m_selecteditems.First.Value.X1.Value, m_selecteditems.First.Value.Y1.Value);
                    break;
                case DashboardItemEditAction.ResizeRight:
                case DashboardItemEditAction.ResizeTopRight:
                    m_startactionposition = new System.Windows.Point(m_selecteditems.First.Value.X2.Value, m_selecteditems.First.Value.Y1.Value);
                    break;
                case DashboardItemEditAction.ResizeBottom:
                case DashboardItemEditAction.ResizeBottomLeft:
                    m_startactionposition = new System.Windows.Point(m_selecteditems.First.Value.X1.Value, m_selecteditems.First.Value.Y2.Value);
                    break;
                case DashboardItemEditAction.ResizeBottomRight:
                    m_startactionposition = new System.Windows.Point(m_selecteditems.First.Value.X2.Value, m_selecteditems.First.Value.Y2.Value);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Turns the finished gesture into one undoable step. The offset is the first selected
        /// item's edge now, minus the start that BeginEditAction saved, on the axes the gesture
        /// changes. Example: a Move that started at X1 3, Y1 5 and ends at X1 7, Y1 5 records
        /// MoveAction(4, 0). Nothing is recorded when there is no selection, no current action, or
        /// a zero offset; after a zero-offset return the action is still None.
        /// </summary>
        public void EndAction()
        {
            if (m_selecteditems.Count == 0)
                return;

            if (m_currentaction == DashboardItemEditAction.None)
                return;

            double deltax;
            double deltay;

            ActionBase action = null;

            // The kind is copied before the reset, so the switch below still sees it.
            var currentaction = m_currentaction;
            m_currentaction = DashboardItemEditAction.None;

            switch (currentaction)
            {
                case DashboardItemEditAction.Move:
                    deltax = m_selecteditems.First.Value.X1.Value - m_startactionposition.X;
                    deltay = m_selecteditems.First.Value.Y1.Value - m_startactionposition.Y;
                    // A drag that ends where it started records nothing.
                    if (deltax == 0 && deltay == 0) return;
                    action = new MoveAction(this, m_selecteditems, deltax, deltay);
                    break;
                // Single-edge resizes record 0 on the axis they do not change.
                case DashboardItemEditAction.ResizeTop:
                    deltay = m_selecteditems.First.Value.Y1.Value - m_startactionposition.Y;
                    if (deltay == 0) return;
                    action = new ResizeAction(this, m_selecteditems, 0, deltay, DashboardItemEditAction.ResizeTop);
                    break;
                case DashboardItemEditAction.ResizeTopLeft:
                    deltax = m_selecteditems.First.Value.X1.Value - m_startactionposition.X;
                    deltay = m_selecteditems.First.Value.Y1.Value - m_startactionposition.Y;
                    if (deltay == 0 && deltax == 0) return;
                    action = new ResizeAction(this, m_selecteditems, deltax, deltay, DashboardItemEditAction.ResizeTopLeft);
                    break;
                case DashboardItemEditAction.ResizeTopRight:
                    deltax = m_selecteditems.First.Value.X2.Value - m_startactionposition.X;
                    deltay = m_selecteditems.First.Value.Y1.Value - m_startactionposition.Y;
                    if (deltay == 0 && deltax == 0) return;
                    action = new ResizeAction(this, m_selecteditems, deltax, deltay, DashboardItemEditAction.ResizeTopRight);
                    break;
                case DashboardItemEditAction.ResizeBottom:
                    deltay = m_selecteditems.First.Value.Y2.Value - m_startactionposition.Y;
                    if (deltay == 0) return;
                    action = new ResizeAction(this, m_selecteditems, 0, deltay, DashboardItemEditAction.ResizeBottom);
                    break;
                case DashboardItemEditAction.ResizeBottomLeft:
                    deltax = m_selecteditems.First.Value.X1.Value - m_startactionposition.X;
                    deltay = m_selecteditems.First.Value.Y2.Value - m_startactionposition.Y;
                    if (deltay == 0 && deltax == 0) return;
                    action = new ResizeAction(this, m_selecteditems, deltax, deltay, DashboardItemEditAction.ResizeBottomLeft);
                    break;
                case DashboardItemEditAction.ResizeBottomRight:
                    deltax = m_selecteditems.First.Value.X2.Value - m_startactionposition.X;
                    deltay = m_selecteditems.First.Value.Y2.Value - m_startactionposition.Y;
                    if (deltay == 0 && deltax == 0) return;
                    action = new ResizeAction(this, m_selecteditems, deltax, deltay, DashboardItemEditAction.ResizeBottomRight);
                    break;
                case DashboardItemEditAction.ResizeLeft:
                    deltax = m_selecteditems.First.Value.X1.Value - m_startactionposition.X;
                    if (deltax == 0) return;
                    action = new ResizeAction(this, m_selecteditems, deltax, 0, DashboardItemEditAction.ResizeLeft);
                    break;
                case DashboardItemEditAction.ResizeRight:
                    deltax = m_selecteditems.First.Value.X2.Value - m_startactionposition.X;
                    if (deltax == 0) return;
                    action = new ResizeAction(this, m_selecteditems, deltax, 0, DashboardItemEditAction.ResizeRight);
                    break;
                // Close needs no offset. The action copies the selection in its constructor before
                // ClearAllItemStates replaces the dashboard's list, so the recorded items survive
                // the reset.
                case DashboardItemEditAction.Close:
                    action = new CloseAction(this, m_selecteditems);
                    ClearAllItemStates();
                    break;
                default:
                    break;
            }

            if (action == null) return;

            // m_currentaction is reset before the switch, so the next
            // BeginEditAction with the same kind is not skipped as a repeat.
            UndoHistory.NewAction(action);
            m_currentaction = DashboardItemEditAction.None;
        }

        /// <summary>
        /// Moves the current selection; MoveAction replays through the overload below with its
        /// saved list.
        /// </summary>
        public void Move(double deltax, double deltay)
        {
            Move(m_selecteditems, deltax, deltay);
        }

        /// <summary>
        /// Uses the same two-pass scheme as resizing. move narrows deltax and deltay for each item
        /// so every box stays inside the grid. The apply pass then shifts all four edges of each
        /// item by the narrowed amounts, keeping sizes unchanged. A null list or a zero move
        /// returns at once.
        /// </summary>
        public void Move(System.Collections.Generic.LinkedList<DashboardItemViewModel> selecteditems, double deltax, double deltay)
        {
            if (selecteditems == null || (deltax == 0 && deltay == 0)) return;

            {
                var item = selecteditems.First;
                while (item != null)
                {
                    move(item.Value, ref deltax, ref deltay, true);
                    item = item.Next;
                }
            }

            if (deltax == 0 && deltay == 0)
                return;

            {
                var item = selecteditems.First;
                while (item != null)
                {
                    move(item.Value, ref deltax, ref deltay, false);
                    item = item.Next;
                }
            }
        }

        /// <summary>
        /// Shared by both passes of ResizeTopEdge. It moves Y1 by delta, clamps it to at most Y2 -
        /// 1 and then to at least 0, and writes back the delta actually possible. The 0 bound is
        /// applied last, so it wins when Y2 is below 1. Example: Y1 10, Y2 30 and delta +25 give
        /// 35, clamped to 29, so delta becomes 19. With testonly true, only delta changes.
        /// </summary>
        protected void resizetop(DashboardItemViewModel item, ref double delta, bool testonly)
        {
            double oldedgepos = item.Y1.Value;
            double oppositeedgepos = item.Y2.Value;

            double newedgepos = oldedgepos + delta;
            if (newedgepos > (oppositeedgepos - 1))
                newedgepos = oppositeedgepos - 1;
            if (newedgepos < 0) newedgepos = 0;

            delta = newedgepos - oldedgepos;

            if (testonly)
                return;

            if (newedgepos != oldedgepos)
            {
                item.Y1.Value = newedgepos;
            }
        }

        /// <summary>
        /// Left-edge twin of resizetop, working on X1 against X2: at most X2 - 1, then at least 0,
        /// with the real delta written back.
        /// </summary>
        protected void resizeleft(DashboardItemViewModel item, ref double delta, bool testonly)
        {
            double oldedgepos = item.X1.Value;
            double oppositeedgepos = item.X2.Value;

            double newedgepos = oldedgepos + delta;
            if (newedgepos > (oppositeedgepos - 1))
                newedgepos = oppositeedgepos - 1;
            if (newedgepos < 0) newedgepos = 0;

            delta = newedgepos - oldedgepos;

            if (testonly)
                return;

            if (newedgepos != oldedgepos)
            {
                item.X1.Value = newedgepos;
            }
        }

        /// <summary>
        /// Moves Y2 by delta, clamped to at least Y1 + 1 and then to at most GridHeight. The grid
        /// limit is applied last, so it wins when Y1 + 1 exceeds GridHeight. The clamped delta is
        /// written back for the caller's next item.
        /// </summary>
        protected void resizebottom(DashboardItemViewModel item, ref double delta, bool testonly)
        {
            double oldedgepos = item.Y2.Value;
            double oppositeedgepos = item.Y1.Value;

            double newedgepos = oldedgepos + delta;
            if (newedgepos < (oppositeedgepos + 1))
                newedgepos = oppositeedgepos + 1;
            if (newedgepos > GridHeight) newedgepos = GridHeight;

            delta = newedgepos - oldedgepos;

            if (testonly)
                return;

            if (newedgepos != oldedgepos)
            {
                item.Y2.Value = newedgepos;
            }
        }

        /// <summary>
        /// Right-edge twin of resizebottom, working on X2, with X1 + 1 as the lower bound and
        /// GridWidth as the upper.
        /// </summary>
        protected void resizeright(DashboardItemViewModel item, ref double delta, bool testonly)
        {
            double oldedgepos = item.X2.Value;
            double oppositeedgepos = item.X1.Value;

            double newedgepos = oldedgepos + delta;
            if (newedgepos < (oppositeedgepos + 1))
                newedgepos = oppositeedgepos + 1;
            if (newedgepos > GridWidth) newedgepos = GridWidth;

            delta = newedgepos - oldedgepos;

            if (testonly)
                return;

            if (newedgepos != oldedgepos)
            {
                item.X2.Value = newedgepos;
            }
        }

        /// <summary>
        /// Narrows deltax and deltay so the box stays in the grid, checking the left and top bounds
        /// first and then the right and bottom ones. Example: with X1 2, X2 10 and GridWidth 12,
        /// deltax -5 becomes -2 and deltax +5 becomes 2. Nothing is written with testonly true, or
        /// once both deltas are 0.
        /// </summary>
        protected void move(DashboardItemViewModel item, ref double deltax, ref double deltay, bool testonly)
        {
            double newy1 = item.Y1.Value;
            double newx1 = item.X1.Value;
            double newx2 = item.X2.Value;
            double newy2 = item.Y2.Value;

            if (newx1 + deltax < 0)
                deltax = -1 * newx1;

            if (newy1 + deltay < 0)
                deltay = -1 * newy1;

            if (newx2 + deltax > GridWidth)
                deltax = GridWidth - newx2;

            if (newy2 + deltay > GridHeight)
                deltay = GridHeight - newy2;

            if (deltax == 0 && deltay == 0)
                return;

            if (testonly) return;

            // All four edges shift by the same amounts, so the item's width and height are
            // unchanged.
            item.Y1.Value += deltay;
            item.X1.Value += deltax;
            item.X2.Value += deltax;
            item.Y2.Value += deltay;
        }
#endregion

#region closure
        /// <summary>
        /// Removes the current selection from Children; the selection list itself is left as it is.
        /// </summary>
        public void CloseSelectedItems()
        {
            CloseSelectedItems(m_selecteditems);
        }

        /// <summary>
        /// Each listed item is removed from Children, and an item that is not present is passed
        /// over by the collection's Remove. The list is not changed, so CloseAction can undo with
        /// the same list.
        /// </summary>
        public void CloseSelectedItems(System.Collections.Generic.LinkedList<DashboardItemViewModel> selecteditems)
        {
            if (selecteditems == null) return;

            {
                var item = selecteditems.First;
                while (item != null)
                {
                    // The next node is read before the removal. The removal only changes Children,
                    // so the walk over the list is undisturbed.
                    var current = item;
                    item = item.Next;
                    Children.Remove(current.Value);
                }
            }
        }

        /// <summary>
        /// Puts closed items back through AttachChild, skipping any already in Children, so undoing
        /// a close twice does not add an item twice.
        /// </summary>
        public void AddItems(System.Collections.Generic.LinkedList<DashboardItemViewModel> items)
        {
            if (items == null) return;

            {
                var item = items.First;
                while (item != null)
                {
                    if (Children.Contains(item.Value) == false)
                        AttachChild(item.Value);
                    
                    item = item.Next;
                }
            }
        }
#endregion

        /// <summary>
        /// Base for the dashboard's undo entries. Both arguments are required, and the selection is
        /// copied into a new list, so later changes to the dashboard's own selection do not alter
        /// what an entry replays.
        /// </summary>
        public abstract class ActionBase : EldaRix.Clipboard.UndoableAction
        {
            public DashboardViewModel Dashboard { get; protected set; }
            public System.Collections.Generic.LinkedList<DashboardItemViewModel> SelectedItems { get; protected set; }

            public ActionBase(DashboardViewModel dashboard, System.Collections.Generic.LinkedList<DashboardItemViewModel> selecteditems)
            {
                if (dashboard == null || selecteditems == null)
                    throw new System.Exception("DashboardViewModel.ActionBase() with invalid parameters.");
                
                Dashboard = dashboard;

                SelectedItems = new System.Collections.Generic.LinkedList<DashboardItemViewModel>();
                foreach (var item in selecteditems)
                {
                    SelectedItems.AddLast(item);
                }
            }
        }

        /// <summary>
        /// Records a drag as an X and Y offset. Redo replays it through Dashboard.Move on the saved
        /// items and Undo replays the negated offsets, so both are clamped to the grid again.
        /// </summary>
        public class MoveAction : ActionBase
        {
            public double OffsetX { get; set; }
            public double OffsetY { get; set; }

            public MoveAction(DashboardViewModel dashboard, System.Collections.Generic.LinkedList<DashboardItemViewModel> selecteditems, double x, double y)
                : base(dashboard, selecteditems)
            {
                // A zero offset on both axes throws; EndAction returns before building one.
                if (x == 0 && y == 0)
                throw new System.Exception("MoveAction() - invalid parameters.");

                OffsetX = x;
                OffsetY = y;
            }

            public override void Redo()
            {
                Dashboard.Move(SelectedItems, OffsetX, OffsetY);                
            }

            public override void Undo()
            {
                Dashboard.Move(SelectedItems, (-1 * OffsetX), (-1 * OffsetY));
            }

            /// <summary>
            /// Fixed label for this kind of entry; ResizeAction and CloseAction return their own.
            /// </summary>
            public override string ToString()
            {
 	            return "DASH-MOVE";
            }
        }

        /// <summary>
        /// Reuses MoveAction's offsets and its zero check, and adds the edge or corner that was
        /// dragged. Move and None are rejected as edges.
        /// </summary>
        public class ResizeAction : MoveAction
        {
            public DashboardItemEditAction Edge { get; protected set; }

            public ResizeAction(DashboardViewModel dashboard, System.Collections.Generic.LinkedList<DashboardItemViewModel> selecteditems, double x, double y, DashboardItemEditAction edge)
                : base(dashboard, selecteditems, x, y)
            {
                if (edge == DashboardItemEditAction.Move || edge == DashboardItemEditAction.None)
                    throw new System.Exception("ResizeAction() - Invalid edge specified.");

                Edge = edge;
            }

            /// <summary>
            /// Corner resizes apply the vertical edge first, then the horizontal one. Each call
            /// narrows its offset against the grid and the opposite edge, as the resize methods do.
            /// </summary>
            public override void Redo()
            {
                switch (Edge)
                {
                    case DashboardItemEditAction.ResizeBottom:
                        Dashboard.ResizeBottomEdge(SelectedItems, OffsetY);
                        break;
                    case DashboardItemEditAction.ResizeBottomLeft:
                        Dashboard.ResizeBottomEdge(SelectedItems, OffsetY);
                        Dashboard.ResizeLeftEdge(SelectedItems, OffsetX);
                        break;
                    case DashboardItemEditAction.ResizeBottomRight:
                        Dashboard.ResizeBottomEdge(SelectedItems, OffsetY);
                        Dashboard.ResizeRightEdge(SelectedItems, OffsetX);
                        break;
                    case DashboardItemEditAction.ResizeTop:
                        Dashboard.ResizeTopEdge(SelectedItems, OffsetY);
                        break;
                    case DashboardItemEditAction.ResizeTopLeft:
                        Dashboard.ResizeTopEdge(SelectedItems, OffsetY);
                        Dashboard.ResizeLeftEdge(SelectedItems, OffsetX);
                        break;
                    case DashboardItemEditAction.ResizeTopRight:
                        Dashboard.ResizeTopEdge(SelectedItems, OffsetY);
                        Dashboard.ResizeRightEdge(SelectedItems, OffsetX);
                        break;
                    case DashboardItemEditAction.ResizeLeft:
                        Dashboard.ResizeLeftEdge(SelectedItems, OffsetX);
                        break;
                    case DashboardItemEditAction.ResizeRight:
                        Dashboard.ResizeRightEdge(SelectedItems, OffsetX);
                        break;
                    default:
                        break;
                }
            }

            /// <summary>
            /// Runs the same edge calls with negated offsets, in the same vertical-then-horizontal
            /// order as Redo.
            /// </summary>
            public override void Undo()
            {
                switch (Edge)
                {
                    case DashboardItemEditAction.ResizeBottom:
                        Dashboard.ResizeBottomEdge(SelectedItems, (-1 * OffsetY));
                        break;
                    case DashboardItemEditAction.ResizeBottomLeft:
                        Dashboard.ResizeBottomEdge(SelectedItems, (-1 * OffsetY));
                        Dashboard.ResizeLeftEdge(SelectedItems, (-1 * OffsetX));
                        break;
                    case DashboardItemEditAction.ResizeBottomRight:
                        Dashboard.ResizeBottomEdge(SelectedItems, (-1 * OffsetY));
                        Dashboard.ResizeRightEdge(SelectedItems, (-1 * OffsetX));
                        break;
                    case DashboardItemEditAction.ResizeTop:
                        Dashboard.ResizeTopEdge(SelectedItems, (-1 * OffsetY));
                        break;
                    case DashboardItemEditAction.ResizeTopLeft:
                        Dashboard.ResizeTopEdge(SelectedItems, (-1 * OffsetY));
                        Dashboard.ResizeLeftEdge(SelectedItems, (-1 * OffsetX));
                        break;
                    case DashboardItemEditAction.ResizeTopRight:
                        Dashboard.ResizeTopEdge(SelectedItems, (-1 * OffsetY));
                        Dashboard.ResizeRightEdge(SelectedItems, (-1 * OffsetX));
                        break;
                    case DashboardItemEditAction.ResizeLeft:
                        Dashboard.ResizeLeftEdge(SelectedItems, (-1 * OffsetX));
                        break;
                    case DashboardItemEditAction.ResizeRight:
                        Dashboard.ResizeRightEdge(SelectedItems, (-1 * OffsetX));
                        break;
                    default:
                        break;
                }
            }

            public override string ToString()
            {
                return "DASH-RESIZE";
            }
        }

        /// <summary>
        /// Records closing the selection: Redo removes the saved items from Children and Undo adds
        /// them back through AddItems.
        /// </summary>
        public class CloseAction : ActionBase
        {
            public CloseAction(DashboardViewModel dashboard, System.Collections.Generic.LinkedList<DashboardItemViewModel> selecteditems)
                : base(dashboard, selecteditems)
            {

            }

            public override void Redo()
            {
                Dashboard.CloseSelectedItems(SelectedItems);
            }

            public override void Undo()
            {
                Dashboard.AddItems(SelectedItems);
            }

            public override string ToString()
            {
                return "DASH-CLOSE";
            }
        }
    }
}
