using MahApps.Metro.Controls;
using Renci.SshNet;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;


namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for controlUpdate.xaml
    /// </summary>
    public partial class ControlUpdate : UserControl
    {
        private MainWindow _m = null;
        public RemoteUnit _r;
        public bool updateinprogress = false;


        public ControlUpdate()
        {
            this.InitializeComponent();
            Application.Current.Dispatcher.Invoke(() =>
            {
                _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            });


            currentFile.Content = _m.pic.strFileName;


        }
        private void SelectFile(object sender, RoutedEventArgs e)
        {
            _m.pic.strFileName = _m.pic.openFile();
            currentFile.Content = _m.pic.strFileName;
        }
        private void doUpdate(object sender, RoutedEventArgs e)
        {
            string cmd = "BOOTLOAD";
            if (string.IsNullOrEmpty(_m.pic.strFileName))
            {
                System.Windows.MessageBox.Show("Please Select A Firmware File");
                return;
            }


            flashTrace.Text = "";
            updateinprogress = true;
            _m.wait4upgradeMAC = _r.mac;
            _m.pic._controlUpdate = this;
            _m.pic.appendFlashTrace("Waiting for Boot Loader...", true);

            _m.cmdQ.add2Q(_r, cmd, 8, 0);



        }
        private void restart(Object sender, RoutedEventArgs e)
        {
            if (updateinprogress)
            {
                _m.pic.commandIndex = 0;
                _m.pic.sendCommand(_m.pic.commandSequence[_m.pic.commandIndex]);
            }
        }
    }


    public partial class RURN_ControlBase : UserControl, INotifyPropertyChanged
    {
        public string _text;
        public bool inCon1Active;
        public bool outCon1Active;
        public int _mixers;
        public RemoteUnit ru;
        public Config_RURN22 caller;
        public List<RoutePath> a_plugs = new List<RoutePath>();

        public double w = 1330;
        public RURN_ControlBase(string name,string label, int inputs,int outputs,int mixers,Config_RURN22 _caller)
        {

            InitializeComponent();
            this.Name = name;
            lbl.Text = label;
            _mixers = mixers;

            System.ComponentModel.DependencyPropertyDescriptor.FromProperty(Control.ActualWidthProperty, typeof(TextBlock))
                                .AddValueChanged(lbl, (s, e) =>
                                {
                                    if(w == 33)
                                    {
                                        w = (int)lbl.ActualWidth;
                                        ImagePoints = new PointCollection(new[] {
                        new Point(0, 0),
                        new Point(w, 0),
                        new Point(w, 2400),
                        new Point(0, 2400)

                    });
                                    }
                                    
                                    
                                });



            ImagePoints = new PointCollection(new[] {
                        new Point(0, 0),
                        new Point(250, 0),
                        new Point(250, 415),
                        new Point(0, 415),
                        new Point(0, 0),

                    });
                this.DataContext = this;
            mixer_paint(_caller);
        }
        public void mixer_paint(Config_RURN22 _caller)
        {
            int _w = 250;
            int _h = 40;
            for (int i = 0; i < _mixers; i ++)
            {
                draw.circle(i,_w / 2 - _h + 50, 15 + (_h + 10) * i * 2, _h * 2, _h*2, thisParent, _caller);
            }
        }
        public void register_a_plug(RoutePath r)
        {
            a_plugs.Add(r);
        }
        public void redraw_plugs()
        {
            if (a_plugs.Count>0)
            {
                foreach(RoutePath r in a_plugs)
                {
                    r.mapPlug();
                }
            }
        }
        public Point getJackCoord(string tagName)
        {
            Point po = new Point(0,0);
            double maxx = 0;
            foreach(var p in ImagePoints)
            {
                maxx = p.X > maxx ? p.X : maxx;
            }

            foreach(Ellipse e in thisParent.Children.OfType<Ellipse>())
            {
                if (e.Tag.ToString() == tagName) {
                    po.X = Canvas.GetLeft(this) + Canvas.GetLeft(e);
                    po.Y = Canvas.GetTop(this) + Canvas.GetTop(e) + 3; 
                    break;
                }
            }
            return po;
        }


        public event PropertyChangedEventHandler PropertyChanged;

        PointCollection imagePoints;
        public PointCollection ImagePoints
        {
            get
            {
                return imagePoints;
            }
            set
            {
                if (imagePoints != value)
                {
                    imagePoints = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("ImagePoints"));
                    }
                }
            }
        }
        private void port_mouseover(object sender, MouseEventArgs e)
        {
            (sender as Ellipse).Fill = System.Windows.Media.Brushes.Red;
        }
        private void port_mouseleave(object sender, MouseEventArgs e)
        {
            Brush myBrush = this.FindResource("BlueButtonBrush") as Brush;
            (sender as Ellipse).Fill = myBrush;
        }
    }
    internal class draw
    {
        public static Ellipse circle(int idx, int x, int y, int width, int height, Canvas cv, Config_RURN22 caller)
        {
            var ellipse = new Ellipse{
                Width = width,
                Height = height,
                Stroke = System.Windows.Media.Brushes.White,
                StrokeThickness = 6,
                Tag = idx
                
            };
            ellipse.IsHitTestVisible = true;

            ellipse.MouseUp += new MouseButtonEventHandler((s, e) => { caller.mixer_select((s as Ellipse).Tag.ToString()); });
            cv.Children.Add(ellipse);
            ellipse.SetValue(Canvas.LeftProperty, (double)x);
            ellipse.SetValue(Canvas.TopProperty, (double)y);
            return ellipse;
        }
        
        static private void mouseup(object sender, MouseButtonEventArgs e)
        {
            System.Windows.MessageBox.Show((sender as Ellipse).Tag.ToString());
        }
    }
}
