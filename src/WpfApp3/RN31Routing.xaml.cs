/*
 * Builds an interactive routing diagram of the units held by the main window. Each unit becomes a
 * draggable connector on the routeDiagram canvas, and audio routes between an output jack and an
 * input jack are drawn as RoutePath curves. A route is made by pressing an output jack, where
 * startRouteDrag remembers the source unit and channel, then releasing on an input jack, where
 * routeSelectEnd draws the path and asks the main window's DU to set the Dante subscription. On
 * load, existing subscriptions are read from each unit's receiverMaps and redrawn. Selected routes
 * are removed from both the diagram and the device, and the viewport pans with the left button and
 * zooms with the wheel.
 */
using MahApps.Metro.Controls;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for RN31Routing.xaml
    /// </summary>
    public partial class RN31Routing : UserControl
    {

        public Window _parent;
        /// <summary>
        /// Live routes. Each entry's path is also a child of routeDiagram and is registered with
        /// both end connectors, so removing a route must undo all three, as the delete handlers and
        /// dropRoute do.
        /// </summary>
        private List<RoutePath> routes = new List<RoutePath>();
        private UIElement draggedItem;
        /// <summary>
        /// Offset of the press point inside the dragged connector, subtracted during moves so the
        /// connector does not jump to put its corner under the pointer.
        /// </summary>
        private Point itemRelativePosition;
        /// <summary>
        /// True while the current press began on a connector body (MouseLeftDown); jack presses set
        /// it false so mouse moves don't reposition the connector.
        /// </summary>
        private bool draggedItemIsAudioConnector = true;
        /// <summary>
        /// Source of a route being drawn, set by startRouteDrag and cleared after routeSelectEnd;
        /// null means no route gesture is pending.
        /// </summary>
        private DDAudioConnector routeSendUnit;
        /// <summary>
        /// 1-based output channel on routeSendUnit, taken from the digits of the pressed jack's
        /// Tag.
        /// </summary>
        private int routeSendChannelIndex;
        private RemoteUnit _r;
        private MainWindow _m;
        /// <summary>
        /// Units shared with the main window; every lookup in this class scans the values rather
        /// than using the key.
        /// </summary>
        private ConcurrentDictionary<string, RemoteUnit> _d;
        /// <summary>
        /// Last pointer position while panning the viewport; null when no pan is in progress.
        /// </summary>
        private Point? mousePos;

        public RN31Routing()
        {
            InitializeComponent();
            try
            {
                // Takes the first open MainWindow; if none is open, reading units throws and the
                // empty catch leaves _m and _d null.
                _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
                _d = _m.units;

            }
            catch (Exception ex) { };
            // Pressing Escape during a drag-and-drop started from this control cancels it.
            QueryContinueDrag += dd_QueryContinueDrag;
        }
        private void dd_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            if (e.EscapePressed)
            {
                e.Action = System.Windows.DragAction.Cancel;
            }
        }
        private void _KeyDown(object sender, KeyEventArgs e)
        {
            // Numpad minus deletes every route the user has toggled selected, both from the
            // diagram and on the destination device.
            if (e.Key == Key.Subtract)
            {
                // Queued on the dispatcher, so the removal runs after the current key event has
                // finished.
                Dispatcher.BeginInvoke((Action)(() =>
                {

                    // Iterates a copy because routes is modified inside the loop.
                    foreach (RoutePath r in routes.ToList())
                    {
                        if (r.selected == true)
                        {
                            r._a_device.a_plugs.Remove(r);
                            r._b_device.a_plugs.Remove(r);
                            routeDiagram.Children.Remove(r.path);
                            // The destination unit is looked up by host name to get the IP address
                            // to send the clear to.
                            RemoteUnit rm = _m.GetUnitByName(r._b_device.ru.hostName);
                            // Destination ports are "R" plus the 1-based receive channel, so "R3"
                            // yields 3.
                            int danteTxNo = Convert.ToInt32(r._b_port.Substring(1));
                            // Clears the Dante subscription on that receive channel of the
                            // destination unit.
                            _m.DU.danteClearDanteRouting(rm.ip, danteTxNo);
                            routes.Remove(r);

                        }
                    }
                }
                 ));
            }
        }
        /// <summary>
        /// Mouse-up on an input jack completes a route begun by startRouteDrag, drawing it and
        /// setting the subscription on the destination.
        /// </summary>
        private void routeSelectEnd(object sender, MouseButtonEventArgs e)
        {

            Regex digitsOnly = new Regex(@"[^\d]+");
            draggedItemIsAudioConnector = false;
            draggedItem = (UIElement)sender;
            // A release with no pending source, because no output jack was pressed first, does
            // nothing.
            if (routeSendUnit == null)
            {
                e.Handled = true;
                return;
            }
            Ellipse outJack = sender as Ellipse;
            // Non-digit characters are stripped from the jack Tag, so a Tag of "in3" gives receive
            // channel 3; a Tag with no digits makes Convert throw.
            Int32 a = Convert.ToInt32(digitsOnly.Replace(outJack.Tag.ToString(), ""));
            // Climbs from the jack through Canvas, Grid and DesignerInterface to reach the
            // connector that owns the jack; the casts assume exactly that nesting.
            Canvas c = outJack.Parent as Canvas;
            Grid stkp = c.Parent as Grid;
            DesignerInterface d = stkp.Parent as DesignerInterface;
            DDAudioConnector dd = d._dd;
            // Example: source amp_1 channel 2 to destination stage_box input 3 gives
            // path_amp_1_T2_stage_box_R3. refreshRoute uses the same scheme, so pathExists catches
            // a route already drawn by either path.
            string bname = "path_" + routeSendUnit.Name + "_T" + routeSendChannelIndex.ToString() + "_" + dd.Name + "_R" + a.ToString();
            if (!pathExists(bname))
            {
                RoutePath r = new RoutePath(bname, routeSendUnit, "T" + routeSendChannelIndex.ToString(), dd, "R" + a.ToString(), routeDiagram);
                routes.Add(r);
                // Subscribes receive channel a of the destination to the source channel named
                // inNames[index-1], with the source identified by its user-supplied name; channel
                // 1 reads inNames[0].
                _m.DU.danteSetRouting(dd.ru.ip, a.ToString(), routeSendUnit.ru.userSuppliedName, routeSendUnit.ru.inNames[routeSendChannelIndex - 1]);
            }
            // Clearing the source means a later release on a jack does not repeat this route.
            routeSendUnit = null;
            e.Handled = true;

        }
        /// <summary>
        /// Mouse-down on an output jack remembers which connector and channel a new route starts
        /// from. No drag-and-drop operation is started; the route is finished by a later mouse-up
        /// on an input jack.
        /// </summary>
        private void startRouteDrag(object sender, MouseButtonEventArgs e)
        {
            Regex digitsOnly = new Regex(@"[^\d]+");
            // False keeps CanvasImages_PreviewMouseMove from moving the connector while a route is
            // being drawn.
            draggedItemIsAudioConnector = false;
            draggedItem = (UIElement)sender;
            Ellipse outJack = sender as Ellipse;
            int outIndex = Convert.ToInt32(digitsOnly.Replace(outJack.Tag.ToString(), ""));
            Canvas c = outJack.Parent as Canvas;
            Grid p = c.Parent as Grid;
            DesignerInterface d = p.Parent as DesignerInterface;
            routeSendUnit = d._dd;
            routeSendChannelIndex = outIndex;
            // Marking the press handled keeps it from reaching the connector's MouseLeftDown,
            // which would start moving the connector instead.
            e.Handled = true;
        }
        /// <summary>
        /// Drag events over connectors and jacks are only marked handled; routes are made from
        /// mouse-down and mouse-up, not from drop data.
        /// </summary>
        public void routeDragOver(object sender, DragEventArgs e)
        {
            e.Handled = true;
        }
        private void dragRouteEnd(object sender, DragEventArgs e)
        {
            e.Handled = true;
        }
        /// <summary>
        /// A press on a connector body starts moving it, and the recorded offset keeps the grab
        /// point under the pointer.
        /// </summary>
        public void MouseLeftDown(object sender, MouseButtonEventArgs e)
        {

            draggedItemIsAudioConnector = true;
            draggedItem = (UIElement)sender;
            itemRelativePosition = e.GetPosition(draggedItem);
            e.Handled = true;
        }

        public void MouseLeftUp(object sender, MouseButtonEventArgs e)
        {
            draggedItem = null;
            routeDiagram.ReleaseMouseCapture();
            e.Handled = true;
        }
        private void CanvasImages_PreviewMouseMove(object sender, MouseEventArgs e)
        {

            if (draggedItemIsAudioConnector == true)
            {
                if (draggedItem == null)
                    return;

                // Example: the pointer at (200,150) on the canvas, after pressing at (20,10)
                // inside the connector, puts the connector's top-left at (180,140).
                var currentPosition = e.GetPosition(routeDiagram) - itemRelativePosition;
                Canvas.SetTop(draggedItem, currentPosition.Y);
                Canvas.SetLeft(draggedItem, currentPosition.X);
                // Capturing on the canvas keeps move events coming when a fast drag leaves the
                // connector.
                routeDiagram.CaptureMouse();
                (draggedItem as DDAudioConnector).redraw_plugs();

            }
            e.Handled = true;
        }

        private void CanvasImages_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // This preview handler on the canvas runs before the connector's own MouseLeftUp. It
            // only handles connector moves, so a release after a jack press still reaches
            // routeSelectEnd.
            if (draggedItemIsAudioConnector == true && draggedItem != null)
            {
                (draggedItem as DDAudioConnector).redraw_plugs();
                draggedItem = null;
                routeDiagram.ReleaseMouseCapture();
                e.Handled = true;
            }

        }
        private void setRoute(object sender, RoutedEventArgs e)
        { }
        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Returns the 1-based channel whose inNames entry equals chanName on the unit whose
        /// normalized host name is deviceName; a match at inNames[2] returns 3. If no unit or
        /// channel matches, it returns 1, so an unresolved source is drawn from channel 1.
        /// </summary>
        public int channelName2Channelindex(string deviceName, string chanName)
        {
            foreach (RemoteUnit ru in _d.Values)
            {
                int t = 0;
                if (ru.hostName.Replace('-', '_') == deviceName)
                {
                    t = 0;
                    // Scans 64 entries, so inNames must hold at least 64.
                    while (t < 64)
                    {
                        if (ru.inNames[t] == chanName) { return t + 1; }
                        t++;
                    }
                }

            }
            return 1;
        }
        /// <summary>
        /// Accepts either a host name or a user-supplied name, with hyphens read as underscores.
        /// Returns the normalized host name of the first match, or null when no unit matches.
        /// </summary>
        public string userName2HostName(string uname)
        {
            foreach (RemoteUnit ru in _d.Values)
            {
                if (ru.hostName.Replace('-', '_') == uname || ru.userSuppliedName.Replace('-', '_') == uname)
                {
                    return ru.hostName.Replace('-', '_');
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the connector with this name. Returns null if none is on the canvas or if its
        /// unit carries UNITFLAG_TIMEOUT2, so routes to or from such units are not drawn.
        /// </summary>
        public DDAudioConnector name2AudioConnector(string name)
        {
            foreach (DDAudioConnector ac in routeDiagram.Children.OfType<DDAudioConnector>())
            {
                if (ac.Name == name)
                {
                    if (_m.DU.checkUnitFlag(ac.ru, RNAudioProperties.UNITFLAG_TIMEOUT2) == true)
                    {
                        return null;
                    }
                    return ac;
                }

            }
            return null;
        }
        /// <summary>
        /// Loaded handler: adds a connector for each unit, then draws routes from the units'
        /// receiver maps. Connectors must come first because name2AudioConnector looks them up on
        /// the canvas.
        /// </summary>
        public void loadme(object sender, RoutedEventArgs e)
        {

            foreach (RemoteUnit r in _d.Values)
            {

                // Host names containing NMC or NLC get a control connector with only an output
                // jack; all other units get a Dante connector.
                if (r.hostName.Contains("NMC") || r.hostName.Contains("NLC"))
                {
                    addControl(r);

                }
                else
                {
                    addDante(r);
                }
            }
            loadRoutes();
        }
        /// <summary>
        /// Adds a unit's Dante connector at (10,130) with jacks that start and finish routes,
        /// unless a connector with the same name is already on the canvas.
        /// </summary>
        public void addDante(RemoteUnit r)
        {
            if (!(AudioConnectorExists(r)))
            {
                // Both handlers only queue an empty action on the dispatcher. They are attached
                // before the timeout check below, so they are attached even when no connector is
                // added.
                r.danteRxUpdated += (EventHandler)((s, ev) =>
                {
                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                    }
                    ));
                });

                r.routeUpdated += (EventHandler)((s, ev) =>
                {
                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                    }
                    ));
                });


                // With channels fixed at 1, only the unit's UNITFLAG_TIMEOUT2 flag decides whether
                // a connector is added. A timed-out unit gets none, and a later call can still add
                // it because AudioConnectorExists stays false.
                int channels = 1;
                DDAudioConnector ddrc2 = new DDAudioConnector(r.hostName.Replace('-','_'),r.userSuppliedName, 2, 2);
                if ((channels == 0) || _m.DU.checkUnitFlag(r, RNAudioProperties.UNITFLAG_TIMEOUT2))
                {

                }
                else
                {
                    ddrc2.setRemoteUnit(r);
                    // Back-reference from the unit to its connector.
                    r._ddac = ddrc2;

                    ddrc2.MouseLeftButtonDown += MouseLeftDown;
                    ddrc2.DragOver += new System.Windows.DragEventHandler(this.routeDragOver);
                    ddrc2.MouseLeftButtonUp += MouseLeftUp;
                    this.routeDiagram.Children.Add(ddrc2);
                    // Every new connector starts at the same spot, so several units sit on top of
                    // one another until they are moved.
                    Canvas.SetTop(ddrc2, 130);
                    Canvas.SetLeft(ddrc2, 10);
                    // Four output rows whose jacks start routes through startRouteDrag; the
                    // channel number comes from each jack's Tag digits.
                    DesignerInterface designerint = new DesignerInterface(ddrc2, 1, 0, 0, 0, 0, "");
                    designerint.outCon1.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.startRouteDrag);
                    designerint.outCon1.DragOver += new System.Windows.DragEventHandler(this.routeDragOver);
                    ddrc2.interfaceStack.Children.Add(designerint);
                    designerint = new DesignerInterface(ddrc2, 2, 0, 0, 0, 0, "");
                    designerint.outCon1.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.startRouteDrag);
                    designerint.outCon1.DragOver += new System.Windows.DragEventHandler(this.routeDragOver);
                    ddrc2.interfaceStack.Children.Add(designerint);
                    designerint = new DesignerInterface(ddrc2, 3, 0, 0, 0, 0, "");
                    designerint.outCon1.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.startRouteDrag);
                    designerint.outCon1.DragOver += new System.Windows.DragEventHandler(this.routeDragOver);
                    ddrc2.interfaceStack.Children.Add(designerint);
                    designerint = new DesignerInterface(ddrc2, 4, 0, 0, 0, 0, "");
                    designerint.outCon1.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.startRouteDrag);
                    designerint.outCon1.DragOver += new System.Windows.DragEventHandler(this.routeDragOver);
                    ddrc2.interfaceStack.Children.Add(designerint);

                    // Input rows, including the one labelled Level 1, whose jacks accept drops and
                    // finish a route through routeSelectEnd on mouse-up.
                    designerint = new DesignerInterface(ddrc2, 0, 1, 0, 0, 0, "");
                    designerint.inCon1.Drop += new System.Windows.DragEventHandler(this.dragRouteEnd);
                    designerint.inCon1.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.routeSelectEnd);
                    designerint.inCon1.AllowDrop = true;
                    ddrc2.interfaceStack.Children.Add(designerint);
                    designerint = new DesignerInterface(ddrc2, 0, 0,1, 0, 0, "Level 1");
                    designerint.inCon1.Drop += new System.Windows.DragEventHandler(this.dragRouteEnd);
                    designerint.inCon1.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.routeSelectEnd);
                    designerint.inCon1.AllowDrop = true;
                    ddrc2.interfaceStack.Children.Add(designerint);
                    designerint = new DesignerInterface(ddrc2, 0, 2, 0, 0, 0, "");
                    designerint.inCon1.Drop += new System.Windows.DragEventHandler(this.dragRouteEnd);
                    designerint.inCon1.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.routeSelectEnd);
                    designerint.inCon1.AllowDrop = true;
                    ddrc2.interfaceStack.Children.Add(designerint);
                    designerint = new DesignerInterface(ddrc2, 0, 3, 0, 0, 0, "");
                    designerint.inCon1.Drop += new System.Windows.DragEventHandler(this.dragRouteEnd);
                    designerint.inCon1.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.routeSelectEnd);
                    designerint.inCon1.AllowDrop = true;
                    ddrc2.interfaceStack.Children.Add(designerint);
                    designerint = new DesignerInterface(ddrc2, 0, 4, 0, 0, 0, "");
                    designerint.inCon1.Drop += new System.Windows.DragEventHandler(this.dragRouteEnd);
                    designerint.inCon1.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.routeSelectEnd);
                    designerint.inCon1.AllowDrop = true;
                    ddrc2.interfaceStack.Children.Add(designerint);

                }
            }
        }
        /// <summary>
        /// Removes connectors whose Name matches dd's, but routes attached to them stay in routes.
        /// Enumerates a copy because removing from Children during enumeration throws.
        /// </summary>
        public void deleteDDCFromDiagram(DDAudioConnector dd)
        {

            foreach (DDAudioConnector d in routeDiagram.Children.OfType<DDAudioConnector>().ToList())
            {
                if (dd.Name == d.Name)
                {
                    routeDiagram.Children.Remove(d);
                }
            }
        }
        /// <summary>
        /// Adds a green control connector at (10,130) with a single output jack. With no input
        /// jack, it can be a route source but never a destination.
        /// </summary>
        public void addControl(RemoteUnit r)
        {
            if (!(ControlConnectorExists(r)))
            {
                DDAudioConnector ddaudioconnector = new DDAudioConnector(r.hostName.Replace('-', '_'), r.userSuppliedName, 0, 0);
                ddaudioconnector.ru = r;
                ddaudioconnector.myGrid.Background = (Brush)FindResource("GreenButtonBrush");
                ddaudioconnector.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.MouseLeftDown);
                ddaudioconnector.DragOver += new System.Windows.DragEventHandler(this.routeDragOver);
                this.routeDiagram.Children.Add(ddaudioconnector);
                Canvas.SetTop(ddaudioconnector, 130);
                Canvas.SetLeft(ddaudioconnector, 10);
                DesignerInterface designerint = new DesignerInterface(ddaudioconnector, 0, 0, 0, 0, 0, " Control");
                designerint.DesignerInt.Width = ddaudioconnector.ActualWidth;
                designerint.outCon1.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.startRouteDrag);
                designerint.outCon1.DragOver += new System.Windows.DragEventHandler(this.routeDragOver);
                ddaudioconnector.interfaceStack.Children.Add(designerint);
            }

        }
        /// <summary>
        /// Matches by normalized host name only, so it also finds Dante connectors. It gives the
        /// same answer as AudioConnectorExists, so each unit gets at most one connector of either
        /// kind.
        /// </summary>
        public bool ControlConnectorExists(RemoteUnit r)
        {
            bool found = false;
            foreach (DDAudioConnector ddc in routeDiagram.Children.OfType<DDAudioConnector>())
            {
                if (ddc.Name == r.hostName.Replace('-', '_'))
                {
                    found = true;
                    break;
                }
            }

            return found;

        }
        public bool AudioConnectorExists(RemoteUnit r)
        {
            bool found = false;
            foreach (DDAudioConnector ddc in routeDiagram.Children.OfType<DDAudioConnector>())
            {
                if (ddc.Name == r.hostName.Replace('-', '_'))
                {
                    found = true;
                    break;
                }
            }

            return found;
        }

        /// <summary>
        /// Applies UpdateRoutes to every known unit.
        /// </summary>
        private void loadRoutes()
        {
            int t1 = 0;
            foreach (RemoteUnit r in _d.Values)
            {
                t1 = 0;
                string v = r.hostName.Replace('-', '_');
                v = userName2HostName(v);
                v = v.Replace('-', '_');
                if (!string.IsNullOrEmpty(r.receiverMaps[t1])) { }
                UpdateRoutes(r);
            }
        }
        /// <summary>
        /// RoutePath names its Path element Name + "_path", so this finds a route by the name built
        /// in routeSelectEnd or refreshRoute.
        /// </summary>
        private bool pathExists(string pname)
        {
            foreach (Path p in routeDiagram.Children.OfType<Path>())
            {
                if (p.Name == pname + "_path")
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Brings receive channels R1–R4 of a unit in line with its receiverMaps: an empty entry
        /// removes the route ending there, and a filled one redraws it. receiverMaps must hold at
        /// least four entries.
        /// </summary>
        private void UpdateRoutes(RemoteUnit r)
        {
            for (int chan = 0; chan < 4; chan++)
            {
                if (string.IsNullOrEmpty(r.receiverMaps[chan]))
                {//drop the route
                    dropRoute(r, chan);
                }
                else
                {
                    refreshRoute(r, chan);
                }
            }
        }

        /// <summary>
        /// Redraws the route feeding receive channel chan+1 of unit r from its map entry, which has
        /// the form channel@device. The existing route on that channel is dropped first, so a
        /// changed subscription replaces the old curve.
        /// </summary>
        private void refreshRoute(RemoteUnit r, int chan)
        {
            int t = 0;
            int t1 = 0;
            int c = 0;
            t1 = routes.Count;
            //clean up any with the same end point
            dropRoute(r, chan);

            // Example: "Mic 1@stage-box" splits into channel "Mic 1" and device "stage_box", which
            // is then resolved from a host or user name to a host name. A map without @ makes
            // temp1[1] throw.
            string[] temp1 = r.receiverMaps[chan].Split('@');
            temp1[1] = temp1[1].Replace('-', '_');
            temp1[1] = userName2HostName(temp1[1]);

            // v is the destination's normalized host name, which is also the Name of its
            // connector.
            string v = r.hostName.Replace('-', '_');
            v = userName2HostName(v);
            v = v.Replace('-', '_');

            // c is the 1-based source channel, which defaults to 1 when the name is not found.
            c = channelName2Channelindex(temp1[1], temp1[0]);
            // An unknown source device resolves to null, so no route is drawn.
            if (string.IsNullOrEmpty(temp1[1]))
            {
                return;
            }
            DDAudioConnector src = name2AudioConnector(temp1[1]);
            DDAudioConnector dest = name2AudioConnector(v);
            // If either connector is missing or timed out, no route is drawn. Unlike
            // routeSelectEnd, nothing is sent to the device here, because the drawing only mirrors
            // the device's current state.
            if (src != null && dest != null)
            {
                #region ORIGINAL LOAD ROUTES
                // Example: source stage_box channel 3 into receive channel 1 (chan 0) of amp_1
                // gives path_stage_box_T3_amp_1_R1.
                string path = "path_" + src.Name + "_T" + c.ToString() + "_" + dest.Name + "_R" + (chan + 1).ToString();
                if (!pathExists(path))
                {
                    RoutePath r1 = new RoutePath(path, src, "T" + c.ToString(), dest, "R" + (chan + 1).ToString(), routeDiagram);
                    r1._canvas.Visibility = Visibility.Visible;
                    t++;
                    t1++;
                    routes.Add(r1);
                }
                #endregion
            }




        }
        /// <summary>
        /// Scales the diagram to the new viewport size: a viewport 1200 wide over a canvas 800 wide
        /// gives an X factor of 1.5. RenderTransform must already be a MatrixTransform or the cast
        /// throws.
        /// </summary>
        private void ViewportSizeChanged(object sender, SizeChangedEventArgs e)
        {
            ((MatrixTransform)routeDiagram.RenderTransform).Matrix = new Matrix(e.NewSize.Width / routeDiagram.ActualWidth, 0, 0, e.NewSize.Height / routeDiagram.ActualHeight, 0, 0);
        }

        /// <summary>
        /// Starts a pan; capturing keeps move events coming while the button is held, even outside
        /// the element.
        /// </summary>
        private void ViewportMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var element = (UIElement)sender;
            element.CaptureMouse();
            mousePos = e.GetPosition(element);
        }
        private void ViewportMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ((UIElement)sender).ReleaseMouseCapture();
            mousePos = null;
            // a route drag released anywhere but on an input jack ends here without a route
            routeSendUnit = null;
        }
        /// <summary>
        /// Each move shifts the view by the pointer's change since the last move and stores the new
        /// position, so a move from (100,50) to (110,45) shifts it by (10,-5).
        /// </summary>
        private void ViewportMouseMove(object sender, MouseEventArgs e)
        {
            if (mousePos.HasValue)
            {
                var mousePos2 = e.GetPosition((UIElement)sender);
                Matrix matrix = this.transform.Matrix;
                matrix.Translate(mousePos2.X - mousePos.Value.X, mousePos2.Y - mousePos.Value.Y);
                this.transform.Matrix = matrix;
                mousePos = mousePos2;
            }
        }
        /// <summary>
        /// Zooms by 10% per wheel step around the pointer; ScaleAt keeps the point under the
        /// pointer fixed. One step out (1/1.1) exactly undoes one step in. The local mousePos
        /// shadows the pan field and leaves it untouched.
        /// </summary>
        private void ViewportMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var mousePos = e.GetPosition((UIElement)sender);
            Matrix matrix = this.transform.Matrix;
            var scale = e.Delta > 0 ? 1.1 : 1 / 1.1;
            matrix.ScaleAt(scale, scale, mousePos.X, mousePos.Y);
            this.transform.Matrix = matrix;
        }

        /// <summary>
        /// Removes from the diagram every route ending at receive channel chan+1 of unit r. Unlike
        /// the delete handlers, it leaves the subscription on the device untouched.
        /// </summary>
        private void dropRoute(RemoteUnit r, int chan)
        {
            foreach (RoutePath r1 in routes.ToList())
            {
                if (r1._b_device.Name == r.hostName.Replace('-', '_'))
                {
                    if (r1._b_port == ("R" + (chan + 1).ToString()))
                    {
                        r1._a_device.a_plugs.Remove(r1);
                        r1._b_device.a_plugs.Remove(r1);
                        routeDiagram.Children.Remove(r1.path);
                        routes.Remove(r1);
                    }
                }
            }
        }
        private void listme(object sender, RoutedEventArgs e)
        {
            try
            {

                foreach (object d in routeDiagram.Children)
                {
                    DDAudioConnector dd = (DDAudioConnector)d;

                }
            }
            catch (Exception ex) { }
            foreach (RoutePath r in routes)
            {
            }

        }

        /// <summary>
        /// Button counterpart of the numpad-minus delete in _KeyDown: removes each selected route
        /// from both connectors, the canvas and the list, and clears its Dante subscription on the
        /// destination.
        /// </summary>
        private void deleteme(object sender, RoutedEventArgs e)
        {

            Dispatcher.BeginInvoke((Action)(() =>
            {

                foreach (RoutePath r in routes.ToList())
                {
                    if (r.selected == true)
                    {
                        r._a_device.a_plugs.Remove(r);
                        r._b_device.a_plugs.Remove(r);
                        routeDiagram.Children.Remove(r.path);
                        RemoteUnit rm = _m.GetUnitByName(r._b_device.ru.hostName);
                        // A port of "R2" gives receive channel 2.
                        int danteTxNo = Convert.ToInt32(r._b_port.Substring(1));
                        _m.DU.danteClearDanteRouting(rm.ip, danteTxNo);
                        routes.Remove(r);

                    }
                }
            }
             ));
        }

    }
}
