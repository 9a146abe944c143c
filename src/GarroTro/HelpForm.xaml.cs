/*
 * Shows a help window whose left-hand menu of buttons is built from an embedded table, and renders
 * the chosen topic's text in a WebView2 control. Each menu button carries a tag and a mode.
 * Clicking a "nav" button rebuilds the menu from the table entry named by its tag and then shows
 * that topic, while a "help" button only shows the topic. Topic text comes from
 * LorlaRix.Datamanager as Base64 and is decoded before it is displayed. The externalNav flag lets
 * the window's own NavigateToString pass through webnav, which cancels any other navigation and
 * hands its URI to the operating system. Both the click handler and hlpLoaded await one shared
 * task that creates the WebView2 environment.
 */
using MahApps.Metro.Controls;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using GarroTro;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using WpfApp3;

namespace GarroTro
{
    /// <summary>
    /// Interaction logic for HelpForm.xaml
    /// </summary>
    public partial class HelpForm : MetroWindow
    {
        /// <summary>
        /// Holds the parsed menuStruct that Json.NET returns; its members are read dynamically as
        /// data, menu, children, topic, tag and mode, so a renamed key fails only at run time.
        /// </summary>
        private dynamic menuMap;
        public MainWindow _p;        
        /// <summary>
        /// The WebView2 environment that both initialisation paths assign; it holds the result of
        /// envCreate.
        /// </summary>
        public CoreWebView2Environment env;
        /// <summary>
        /// Stays null until the first caller assigns the creation task through ??=; every later
        /// caller awaits that same task instead of starting a second environment.
        /// </summary>
        private System.Threading.Tasks.Task<CoreWebView2Environment> envCreate;

        /// <summary>
        /// Single-quoted JSON that Json.NET parses into a data array of menus. Each menu is keyed
        /// by 'menu' and lists children with a caption ('topic'), a key ('tag') and a 'mode'. A tag
        /// is used both as the help topic to show and, for 'nav' children, as the menu to load
        /// next. For example, in the RU-NMP44 menu the child Attenuation (tag nmp44-atten, help)
        /// shows nmp44-atten and leaves the menu as it is. Entries keyed by help-only tags such as
        /// rn-atten are loaded when the window opens with that topic.
        /// </summary>
        private string menuStruct = "{'data': [{'menu': 'HelpTop',      'children':  [{'topic': 'Dashboard', 'tag': 'Dashboard', 'mode': 'nav'},{'topic': 'Options', 'tag': 'Options', 'mode': 'nav'}, {'topic': 'Resources', 'tag': 'Resources', 'mode': 'help'}, {'topic': 'Caveats', 'tag': 'Caveats', 'mode': 'help'}, {'topic': 'App Notes', 'tag': 'App Notes', 'mode': 'help'}]},\r\n" +
                                        "{'menu': 'Dashboard',    'children':  [{'topic': 'Options', 'tag': 'Options', 'mode': 'nav'},{'topic': 'Controls','tag': 'Controls', 'mode': 'nav'},{'topic': 'Controllable','tag': 'Controllable', 'mode': 'nav'},{'topic': 'Other Dante','tag': 'Dante-other', 'mode': 'help'}]}, \r\n" +
                                        "{'menu': 'Controllable', 'children':  [{'topic': 'Dashboard', 'tag': 'Dashboard', 'mode': 'nav'},{'topic': 'Controllable','tag': 'Controllable', 'mode': 'nav'},{'topic': 'RU-NMP44', 'tag': 'RU-NMP44', 'mode': 'nav'}, {'topic': 'BlueTooth', 'tag': 'BlueTooth', 'mode': 'nav'},{'topic': 'DD-RN Series', 'tag': 'DD-RN Series', 'mode': 'nav'},{'topic': 'D-RN Series', 'tag': 'D-RN Series', 'mode': 'nav'},]},\r\n" +
                                        "{'menu': 'RU-NMP44',     'children':  [{'topic': 'Dashboard', 'tag': 'Dashboard', 'mode': 'nav'},{'topic': 'Controllable', 'tag': 'Controllable', 'mode': 'nav'},{'topic': 'RU-NMP44', 'tag': 'RU-NMP44', 'mode': 'nav'},{'topic': 'Mixers', 'tag': 'Mixers', 'mode': 'help'},{'topic': 'Attenuation', 'tag': 'nmp44-atten', 'mode': 'help'}, {'topic': 'Ducking', 'tag': 'Ducking', 'mode': 'help'}, {'topic': 'Presets', 'tag': 'nmp44-presets', 'mode': 'help'}]},\r\n" +
                                        "{'menu': 'DD-RN Series', 'children':  [{'topic': 'Dashboard', 'tag': 'Dashboard', 'mode': 'nav'},{'topic': 'Controllable', 'tag': 'Controllable', 'mode': 'nav'},{'topic': 'DD-RN Series', 'tag': 'DD-RN Series', 'mode': 'help'},{'topic': 'Attenuation', 'tag': 'rn-atten', 'mode': 'help'}, {'topic': 'Gains/Phantoms', 'tag': 'rn-gain-phantom', 'mode': 'help'},  {'topic': 'Input Switching', 'tag': 'rn-input-switching', 'mode': 'help'}]},\r\n" +
                                        "{'menu': 'D-RN Series',  'children':  [{'topic': 'Dashboard', 'tag': 'Dashboard', 'mode': 'nav'},{'topic': 'Controllable', 'tag': 'Controllable', 'mode': 'nav'},{'topic': 'D-RN Series', 'tag': 'D-RN Series', 'mode': 'help'},{'topic': 'Attenuation', 'tag': 'rn-atten', 'mode': 'help'}, {'topic': 'Gains/Phantoms', 'tag': 'rn-gain-phantom', 'mode': 'help'},  {'topic': 'Input Switching', 'tag': 'rn-input-switching', 'mode': 'help'}]},\r\n" +
                                        "{'menu': 'BlueTooth',    'children':  [{'topic': 'Dashboard', 'tag': 'Dashboard', 'mode': 'nav'},{'topic': 'Controllable','tag': 'Controllable', 'mode': 'nav'},{'topic': 'DD-BTN44', 'tag': 'DD-BTN44', 'mode': 'nav'},{'topic': 'D-BTN21', 'tag': 'D-BTN21', 'mode': 'nav'}]},\r\n" +
                                        "{'menu': 'DD-BTN44',     'children':  [{'topic': 'Dashboard', 'tag': 'Dashboard', 'mode': 'nav'},{'topic': 'BlueTooth', 'tag': 'BlueTooth', 'mode': 'nav'},{'topic': 'DD-BTN44', 'tag': 'DD-BTN44', 'mode': 'help'},{'topic': 'Media', 'tag': 'btn44-media', 'mode': 'help'},{'topic': 'Configuration', 'tag': 'btn44-config', 'mode': 'help'},{'topic': 'FW Update', 'tag': 'btn44-fwupdate', 'mode': 'help'}]},\r\n" +
                                        "{'menu': 'D-BTN21',      'children':  [{'topic': 'Dashboard', 'tag': 'Dashboard', 'mode': 'nav'},{'topic': 'BlueTooth', 'tag': 'BlueTooth', 'mode': 'nav'},{'topic': 'DD-BTN44', 'tag': 'DD-BTN44', 'mode': 'help'},{'topic': 'Media', 'tag': 'btn44-media', 'mode': 'help'},{'topic': 'Configuration', 'tag': 'btn44-config', 'mode': 'help'},{'topic': 'FW Update', 'tag': 'btn44-fwupdate', 'mode': 'help'}]},\r\n" +
                                        "{'menu': 'Options',      'children':  [{'topic': 'Dashboard', 'tag': 'Dashboard', 'mode': 'nav'}]},\r\n" +
                                        "{'menu': 'Controls',     'children':  [{'topic': 'Dashboard', 'tag': 'Dashboard', 'mode': 'nav'},{'topic': 'Controls','tag': 'Controls', 'mode': 'nav'},{'topic': 'D-NMC1', 'tag': 'D-NMC1', 'mode': 'nav'},{'topic': 'D-NLC1', 'tag': 'D-NLC1', 'mode': 'nav'},{'topic': 'D-NMC1R', 'tag': 'D-NMC1R', 'mode': 'nav'},{'topic': 'D-NLC1R', 'tag': 'D-NLC1R', 'mode': 'nav'}]},\r\n" +
                                        "{'menu': 'Dante-other',  'children':  [{'topic': 'Dashboard', 'tag': 'Dashboard', 'mode': 'nav'},{'topic': 'Options', 'tag': 'Options', 'mode': 'nav'}, {'topic': 'Resources', 'tag': 'Resources', 'mode': 'help'}, {'topic': 'Caveats', 'tag': 'Caveats', 'mode': 'help'}, {'topic': 'App Notes', 'tag': 'App Notes', 'mode': 'help'}]},                                        \r\n" +

                                        "{'menu': 'rn-atten',        'children':   [{'topic': 'Dashboard', 'tag': 'Dashboard', 'mode': 'nav'},{'topic': 'DD-RN Series', 'tag': 'DD-RN Series', 'mode': 'help'},{'topic': 'Attenuation', 'tag': 'rn-atten', 'mode': 'help'}, {'topic': 'Gains/Phantoms', 'tag': 'rn-gain-phantom', 'mode': 'help'}, {'topic': 'Input Switching', 'tag': 'rn-input-switching', 'mode': 'help'}]},\r\n" +
                                        "{'menu': 'rn-gain-phantom', 'children':   [{'topic': 'Dashboard', 'tag': 'Dashboard', 'mode': 'nav'},{'topic': 'DD-RN Series', 'tag': 'DD-RN Series', 'mode': 'help'},{'topic': 'Attenuation', 'tag': 'rn-atten', 'mode': 'help'}, {'topic': 'Gains/Phantoms', 'tag': 'rn-gain-phantom', 'mode': 'help'}, {'topic': 'Input Switching', 'tag': 'rn-input-switching', 'mode': 'help'}]},\r\n" +
                                        "{'menu': 'rn-preset',       'children':   [{'topic': 'Dashboard', 'tag': 'Dashboard', 'mode': 'nav'},{'topic': 'DD-RN Series', 'tag': 'DD-RN Series', 'mode': 'help'},{'topic': 'Attenuation', 'tag': 'rn-atten', 'mode': 'help'}, {'topic': 'Gains/Phantoms', 'tag': 'rn-gain-phantom', 'mode': 'help'}, {'topic': 'Input Switching', 'tag': 'rn-input-switching', 'mode': 'help'}]},\r\n" +
                                        "{'menu': 'rn-input-switching', 'children':[{'topic': 'Dashboard', 'tag': 'Dashboard', 'mode': 'nav'},{'topic': 'DD-RN Series', 'tag': 'DD-RN Series', 'mode': 'help'},{'topic': 'Attenuation', 'tag': 'rn-atten', 'mode': 'help'}, {'topic': 'Gains/Phantoms', 'tag': 'rn-gain-phantom', 'mode': 'help'}, {'topic': 'Input Switching', 'tag': 'rn-input-switching', 'mode': 'help'}]},\r\n" +
                                        


                                        "{'menu': 'nmp44-atten',   'children':  [{'topic': 'Dashboard', 'tag': 'Dashboard', 'mode': 'nav'},{'topic': 'RU-NMP44', 'tag': 'RU-NMP44', 'mode': 'help'},{'topic': 'Mixers', 'tag': 'Mixers', 'mode': 'help'},{'topic': 'Attenuation', 'tag': 'nmp44-atten', 'mode': 'help'}, {'topic': 'Ducking', 'tag': 'Ducking', 'mode': 'help'}, {'topic': 'Presets', 'tag': 'nmp44-presets', 'mode': 'help'}]},\r\n" +
                                        "{'menu': 'Mixers',        'children':  [{'topic': 'Dashboard', 'tag': 'Dashboard', 'mode': 'nav'},{'topic': 'RU-NMP44', 'tag': 'RU-NMP44', 'mode': 'help'},{'topic': 'Mixers', 'tag': 'Mixers', 'mode': 'help'},{'topic': 'Attenuation', 'tag': 'nmp44-atten', 'mode': 'help'}, {'topic': 'Ducking', 'tag': 'Ducking', 'mode': 'help'}, {'topic': 'Presets', 'tag': 'nmp44-presets', 'mode': 'help'}]},\r\n" +
                                        "{'menu': 'Ducking',       'children':  [{'topic': 'Dashboard', 'tag': 'Dashboard', 'mode': 'nav'},{'topic': 'RU-NMP44', 'tag': 'RU-NMP44', 'mode': 'help'},{'topic': 'Mixers', 'tag': 'Mixers', 'mode': 'help'},{'topic': 'Attenuation', 'tag': 'nmp44-atten', 'mode': 'help'}, {'topic': 'Ducking', 'tag': 'Ducking', 'mode': 'help'}, {'topic': 'Presets', 'tag': 'nmp44-presets', 'mode': 'help'}]},\r\n" +
                                        "{'menu': 'nmp44-presets', 'children':  [{'topic': 'Dashboard', 'tag': 'Dashboard', 'mode': 'nav'},{'topic': 'RU-NMP44', 'tag': 'RU-NMP44', 'mode': 'help'},{'topic': 'Mixers', 'tag': 'Mixers', 'mode': 'help'},{'topic': 'Attenuation', 'tag': 'nmp44-atten', 'mode': 'help'}, {'topic': 'Ducking', 'tag': 'Ducking', 'mode': 'help'}, {'topic': 'Presets', 'tag': 'nmp44-presets', 'mode': 'help'}]},\r\n" +

                                        "{'menu': 'btn44-media',    'children':  [{'topic': 'Dashboard', 'tag': 'Dashboard', 'mode': 'nav'},{'topic': 'DD-BTN44', 'tag': 'DD-BTN44', 'mode': 'help'},{'topic': 'Media', 'tag': 'btn44-media', 'mode': 'help'},{'topic': 'Configuration', 'tag': 'btn44-config', 'mode': 'help'},{'topic': 'FW Update', 'tag': 'btn44-fwupdate', 'mode': 'help'}]},\r\n" +
                                        "{'menu': 'btn44-config',   'children':  [{'topic': 'Dashboard', 'tag': 'Dashboard', 'mode': 'nav'},{'topic': 'DD-BTN44', 'tag': 'DD-BTN44', 'mode': 'help'},{'topic': 'Media', 'tag': 'btn44-media', 'mode': 'help'},{'topic': 'Configuration', 'tag': 'btn44-config', 'mode': 'help'},{'topic': 'FW Update', 'tag': 'btn44-fwupdate', 'mode': 'help'}]},\r\n" +
                                        "{'menu': 'btn44-fwupdate', 'children':  [{'topic': 'Dashboard', 'tag': 'Dashboard', 'mode': 'nav'},{'topic': 'DD-BTN44', 'tag': 'DD-BTN44', 'mode': 'help'},{'topic': 'Media', 'tag': 'btn44-media', 'mode': 'help'},{'topic': 'Configuration', 'tag': 'btn44-config', 'mode': 'help'},{'topic': 'FW Update', 'tag': 'btn44-fwupdate', 'mode': 'help'}]},\r\n" +


                                        "{'menu': 'D-NMC1',  'children':   [{'topic': 'Dashboard', 'tag': 'Dashboard', 'mode': 'nav'},{'topic': 'Controls','tag': 'Controls', 'mode': 'nav'},{'topic': 'D-NMC1', 'tag': 'D-NMC1', 'mode': 'help'},{'topic': 'D-NLC1', 'tag': 'D-NLC1', 'mode': 'help'}, {'topic': 'D-NMC1R', 'tag': 'D-NMC1R', 'mode': 'help'},{'topic': 'D-NLC1R', 'tag': 'D-NLC1R', 'mode': 'help'}]},\r\n" +
                                        "{'menu': 'D-NLC1',  'children':   [{'topic': 'Dashboard', 'tag': 'Dashboard', 'mode': 'nav'},{'topic': 'Controls','tag': 'Controls', 'mode': 'nav'},{'topic': 'D-NMC1', 'tag': 'D-NMC1', 'mode': 'help'},{'topic': 'D-NLC1', 'tag': 'D-NLC1', 'mode': 'help'}, {'topic': 'D-NMC1R', 'tag': 'D-NMC1R', 'mode': 'help'},{'topic': 'D-NLC1R', 'tag': 'D-NLC1R', 'mode': 'help'}]},\r\n" +
                                        "{'menu': 'D-NLC1R', 'children':   [{'topic': 'Dashboard', 'tag': 'Dashboard', 'mode': 'nav'},{'topic': 'Controls','tag': 'Controls', 'mode': 'nav'},{'topic': 'D-NMC1', 'tag': 'D-NMC1', 'mode': 'help'},{'topic': 'D-NLC1', 'tag': 'D-NLC1', 'mode': 'help'}, {'topic': 'D-NMC1R', 'tag': 'D-NMC1R', 'mode': 'help'},{'topic': 'D-NLC1R', 'tag': 'D-NLC1R', 'mode': 'help'}]},\r\n" +
                                        "{'menu': 'D-NMC1R', 'children':   [{'topic': 'Dashboard', 'tag': 'Dashboard', 'mode': 'nav'},{'topic': 'Controls','tag': 'Controls', 'mode': 'nav'},{'topic': 'status', 'tag': 'd-nmc1r-status', 'mode': 'help'},{'topic': 'presets', 'tag': 'd-nmc1r-presets', 'mode': 'help'}, {'topic': 'props', 'tag': 'd-nmc1r-props', 'mode': 'help'}]},\r\n" +

                                        "{'menu': 'nmc1r-presets', 'children':  [{'topic': 'Dashboard', 'tag': 'Dashboard', 'mode': 'nav'},{'topic': 'D-NMC1R', 'tag': 'D-NMC1R', 'mode': 'help'},{'topic': 'Mixers', 'tag': 'Mixers', 'mode': 'help'},{'topic': 'Attenuation', 'tag': 'nmp44-atten', 'mode': 'help'}, {'topic': 'Ducking', 'tag': 'Ducking', 'mode': 'help'}, {'topic': 'Presets', 'tag': 'nmp44-presets', 'mode': 'help'}]},\r\n" +


                                        "]}";


        /// <summary>
        /// Starts true, so every navigation is treated as external until HelpTopic clears the flag
        /// for its own NavigateToString.
        /// </summary>
        public Boolean externalNav = true;

        /// <summary>
        /// topic must not be null, because ProcessHelpMenu reads its Length. It names both the
        /// starting menu and the first topic shown.
        /// </summary>
        public HelpForm(MainWindow p, string topic)
        {
            InitializeComponent();
            _p = p;

            // The table is parsed on every construction; malformed text would throw here, before
            // the window shows anything.
            menuMap = Newtonsoft.Json.JsonConvert.DeserializeObject(menuStruct);

            this.Title = "Help - " + topic;

            // This button is never added to HelpMenu; it only carries the starting topic in its
            // Tag so the normal click path can run.
            ExtendedButton btn = new ExtendedButton();
            btn.Tag = topic;
            ProcessHelpMenu(topic);
            // HelpTopicBtn is async void, so the constructor returns at its first await while
            // WebView2 is still initialising; the topic appears once that initialisation
            // completes.
            HelpTopicBtn(btn, null);
            this.WindowState = WindowState.Normal;
        }

        /// <summary>
        /// Rebuilds the menu for the table entry whose 'menu' equals str exactly (ordinal and
        /// case-sensitive). A name with no entry leaves the menu empty. A name that appeared in two
        /// entries would have both child lists appended, because the loop does not stop at the
        /// first match.
        /// </summary>
        public void ProcessHelpMenu(string str)
        {
            this.HelpMenu.Children.Clear();
            // The value logged is the length of the menu name, not of the table.
            Console.WriteLine("Loading menu file of length:{0}", str.Length);

            foreach (var item in menuMap.data)
            {
                if (item.menu.ToString().Equals(str))
                {
                    foreach (var kid in item.children)
                    {
                        AddMenuButton(kid.topic.ToString(), kid.tag.ToString(), kid.mode.ToString());
                    }
                }

            }

            // New buttons are created without a style, so this pass gives every one of them
            // ButtonStyle99.
            ResetDashboardButtons();
        }

        /// <summary>
        /// The button is appended in table order. Its DisplayInRed flag later tells HelpTopicBtn
        /// whether a click should also rebuild the menu.
        /// </summary>
        public void AddMenuButton(String buttonTopic, String buttonTag, string buttonMode)
        {
            ExtendedButton btn = new ExtendedButton();
            btn.Content = buttonTopic;
            btn.Tag = buttonTag;
            btn.DisplayInRed = false;
            // Only the exact string "nav" marks a navigating button; any other mode, including a
            // misspelt one, behaves as a plain help topic.
            if (buttonMode.Equals("nav"))
            {
                btn.DisplayInRed = true;
            }

            // Every menu button shares one click handler, which reads the button's Tag and
            // DisplayInRed.
            btn.Click += HelpTopicBtn;
            btn.Margin = new Thickness(5, 5, 5, 5);
            btn.Height = 35;
            btn.FontWeight = FontWeights.Bold;
            HelpMenu.Children.Add(btn);
        }

        /// <summary>
        /// Appends one button per topic name from the data manager, using the name as both caption
        /// and tag; it does not clear HelpMenu first and does not set DisplayInRed.
        /// </summary>
        private void LoadButtons()
        {
            string[] buttons = LorlaRix.Datamanager.GetSystemHelpTopics().ToArray();

            foreach (string button in buttons)
            {
                ExtendedButton btn = new ExtendedButton();
                btn.Content = button;
                btn.Tag = button;
                btn.Style = FindResource("ButtonStyle99") as Style;
                btn.Click += HelpTopicBtn;
                btn.Margin = new Thickness(5, 5, 5, 5);
                btn.Height = 35;
                btn.FontWeight = FontWeights.Bold;
                HelpMenu.Children.Add(btn);
            }
        }

        /// <summary>
        /// Clears any highlight by giving every menu child ButtonStyle99. The cast in the foreach
        /// means a HelpMenu child that is not a Button would throw InvalidCastException, and
        /// FindResource throws if the style key is missing.
        /// </summary>
        private void ResetDashboardButtons()
        {

            Style buttonStyleCommitted = this.FindResource("ButtonStyle99") as Style;
            foreach (Button btns in HelpMenu.Children)
            {
                btns.Style = buttonStyleCommitted;
            }
        }

        //This event handles clicks from the dashboard buttons.
        private async void HelpTopicBtn(object sender, RoutedEventArgs e)
        {
            //Cleanup dashboard button highlighting
            ResetDashboardButtons();

            // sender must be an ExtendedButton with a non-null Tag; either condition failing
            // throws here.
            ExtendedButton btn = (ExtendedButton)sender;
            String tag = btn.Tag.ToString();
            
            // This highlight shows only while WebView2 initialises, because HelpTopic restyles
            // every menu button afterwards.
            Style buttonStyleCommitted = this.FindResource("ButtonStyle3") as Style;
            btn.Style = buttonStyleCommitted;

            // CoreWebView2 stays null until EnsureCoreWebView2Async completes, so the navigation
            // below must follow this await. The folder holds the browser's user data and must be
            // writable. The environment is created once and shared with hlpLoaded.
            if (webBrowser1.CoreWebView2 == null)
            {
                this.env = await (envCreate ??= CoreWebView2Environment.CreateAsync(null, "c:\\temp\\hh", null));
                await webBrowser1.EnsureCoreWebView2Async(this.env);
            }
            // A nav click such as Controls from the Dashboard menu replaces the menu with the
            // Controls entry's six buttons, then shows the Controls topic.
            if (btn.DisplayInRed == true)
            {
                ProcessHelpMenu(tag);
                HelpTopic(tag);
            }
            else
            {
                HelpTopic(tag);
            }
            
        }

        /// <summary>
        /// CoreWebView2 must already exist, because NavigateToString is called on it directly.
        /// HelpTopicBtn ensures this before it calls here. The method returns the decoded text, or
        /// the fallback message when the topic cannot be shown.
        /// </summary>
        public String HelpTopic(String topic)
        {
            try
            {
                // Must run before the NavigateToString below; webnav lets exactly one
                // navigation through while this flag is false.
                externalNav = false;
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc.ToString());
            }

            // A null topic is turned into an empty string so that the title and the tag comparison
            // below stay valid; the empty topic is then given the fallback message.
            if (String.IsNullOrEmpty(topic))
            {
                topic = "";
            }

            String helpData;
            // The stored help text is expected to be Base64; it is checked and decoded below.
            helpData = LorlaRix.Datamanager.GetSystemHelpTopic(topic);
            this.Title = "Help - " + topic;

            // Any of the three conditions replaces the content with a plain message, so the
            // browser always receives some string.
            if (String.IsNullOrEmpty(topic) || String.IsNullOrEmpty(helpData) || !DatabaseRefresh.IsBase64String(helpData))
            {
                helpData = "This topic is unavailable";
            }
            else
            {
                helpData = DatabaseRefresh.Base64Decode(helpData);
            }
            ResetDashboardButtons();
            // Only a button whose tag equals the topic exactly gets MenuButtonPoint. After a nav
            // click, for example, the rebuilt menu's own entry with that tag, if it has one, is
            // highlighted.
            foreach (Button btns in HelpMenu.Children)
            {
                if ((string)btns.Tag == topic)
                {
                    btns.Style = FindResource("MenuButtonPoint") as Style;
                }
            }
            // The navigation this starts is the one that webnav lets through because externalNav
            // is false.
            webBrowser1.CoreWebView2.NavigateToString(helpData);
            Console.WriteLine("z-externalNav:{0}", externalNav);
            return helpData;
        }

        //This event opens the app splash page
        private void OpenSplash(object sender, RoutedEventArgs e)
        {
            bool alreadyOpen = false;

            //Check to see if the splash window is already open
            foreach (SplashScreen win in Application.Current.Windows.OfType<SplashScreen>())
            {
                // Every open SplashScreen is activated, and the flag stops a new one from being
                // created.
                alreadyOpen = true;
                win.Activate();
                win.BringIntoView();
            }

            //If its not open, then make it so.
            if (!alreadyOpen)
            {
                GarroTro.SplashScreen splash = new GarroTro.SplashScreen();
                splash.Show();
            }
        }

        //This event opens the web site behind the logo
        private void LaunchELRIVELSite(object sender, MouseButtonEventArgs e)
        {
            // The URL is handed to Process.Start, which opens it outside this window.
            var psInfo = new ProcessStartInfo
            {
                FileName = "http://www.vendor-site.example",
            };
            Process.Start(psInfo);
        }

        /// <summary>
        /// Mouse.OverrideCursor applies to the whole application, so setting it back to null is
        /// what restores normal per-element cursors after logoSetPointer.
        /// </summary>
        private void logoClearPointer(object sender, MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Sets the hand cursor for the whole application until logoClearPointer sets it back to
        /// null.
        /// </summary>
        private void logoSetPointer(object sender, MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        /// <summary>
        /// Routes navigations with a one-shot flag: while externalNav is true, it cancels the
        /// navigation and opens e.Uri in the system's default handler.
        /// </summary>
        private void webnav(object sender, NavigatingCancelEventArgs e)
        {
            Console.WriteLine("a-externalNav:{0}", externalNav);
            // e.Uri must be non-null on this branch, because ToString is called on it.
            if (externalNav)
            {
                Console.WriteLine("Did I get here?");
                e.Cancel = true;
                var psInfo = new ProcessStartInfo
                {
                    FileName = e.Uri.ToString(),
                };
                Process.Start(psInfo);
            }
            else
            {
                try
                {
                    // Setting the flag back to true means that only the single navigation started
                    // by HelpTopic is allowed. The next one, such as a link clicked in the help
                    // text, is sent outside the window.
                    externalNav = true;
                    Console.WriteLine("b-externalNav:{0}", externalNav);
                }
                catch (Exception exc)
                {
                    Console.WriteLine("externalnav:{0}", exc.ToString());
                }
                return;
            }
        }

        private async void hlpLoaded(object sender, RoutedEventArgs e)
        {
            // Awaits the same environment as the click handler; whichever runs first starts its
            // creation, so WebView2 is never initialised with a second one.
            this.env = await (envCreate ??= CoreWebView2Environment.CreateAsync(null, "c:\\temp\\hh", null));
            // Runs on both paths so that CoreWebView2 is ready even before any button is clicked;
            // it is called with the same environment the click handler uses.
            await webBrowser1.EnsureCoreWebView2Async(this.env);
            return;
        }
    }
}
