/*
 * Shows two score tables: a local one kept in GlobalData.LocalData and saved to storage, and a
 * global one fetched through a shared AWSManager. ShowHallOfFame starts a query, and its callback
 * AWS_OnSelect fills GlobalEntries and always refreshes LocalEntries. After a game, AddNewScore
 * opens a name box. When the box loses focus, which Enter triggers, the entry is inserted into the
 * local list and saved. It is sent to the server only as the new top score, and the global list is
 * queried again afterwards. A server error sets isOffline, which stops further queries from this
 * control.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using AWSManager;
using System.Globalization;
using Microsoft.Collections.Generic;
using System.Threading;

namespace CopyCat
{
    public partial class HallOfFame : UserControl
    {
        /// <summary>
        /// Static, so every instance shares one AWSManager, and each constructor adds its own
        /// handlers to it.
        /// </summary>
        private static AWSManager.AWSManager AWS = new AWSManager.AWSManager();
        private string domain = "RappinCat";
        public ObservableCollection<HallOfFameEntry> GlobalEntries = new ObservableCollection<HallOfFameEntry>();
        public ObservableCollection<HallOfFameEntry> LocalEntries = new ObservableCollection<HallOfFameEntry>();
        /// <summary>
        /// Once GoOffline sets this, it stays true, and later fetches go straight to GoOffline
        /// without querying.
        /// </summary>
        private bool isOffline = false;
        /// <summary>
        /// Bottom margin saved when the name box gains focus and restored after the entry is
        /// committed.
        /// </summary>
        private double oldMargin;

        /// <summary>
        /// Position and score handed over by AddNewScore and used when the name entry is committed.
        /// </summary>
        private int newPosition;
        private int newScore;

        public HallOfFame()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(HallOfFame_Loaded);    
            this.Unloaded += new RoutedEventHandler(HallOfFame_Unloaded);

            // IsTabStop lets the control itself take focus, which the Enter key handler relies on
            // to pull focus off the name box.
            this.IsTabStop = true;
            this.newEntry.Visibility = Visibility.Collapsed;

            this.txtEnterName.LostFocus += new RoutedEventHandler(txtEnterName_LostFocus);
            this.txtEnterName.GotFocus += new RoutedEventHandler(txtEnterName_GotFocus);
            AWS.OnPutAttributes += new AWSManager.OnPutAttributesCompleted(AWS_OnPutAttributes);
            AWS.OnSelect += new AWSManager.OnSelectComplated(AWS_OnSelect);

            LocalData.LoadLocalData();
        }


        /// <summary>
        /// Rebuilds GlobalEntries from the query result. Ranks follow the order of the Item
        /// elements, and each item's first child is its id. Each Attribute's first child holds the
        /// attribute name, with the value in the next sibling, and names other than name, locale
        /// and score are ignored. The zero-padded score parses as a plain integer, so "000000042"
        /// becomes 42. The finally block refreshes the local table whether the query succeeded,
        /// failed or threw.
        /// </summary>
        void AWS_OnSelect(object sender, XDocument xdoc, Exception Error)
        {
            try
            {
                if (Error == null)
                {
                    int rank = 0;
                    GlobalEntries.Clear();

                    // circle through results and print them on the right side (first check for item name)
                    foreach (XElement item in xdoc.DescendentsWithNamespace("Item"))
                    {
                        HallOfFameEntry entry = new HallOfFameEntry();
                        rank++;
                        entry.rank = rank;
                        // get the user id
                        entry.id = (item.FirstNode as XElement).Value;

                        foreach (XElement attribute in item.DescendentsWithNamespace("Attribute"))
                        {
                            XElement node = (attribute.FirstNode as XElement);
                            // retrieve the score
                            switch( node.Value)
                            {
                                case "name":
                                    entry.name = (node.NextNode as XElement).Value;
                                    break;
                                case "locale":
                                    entry.locale = (node.NextNode as XElement).Value;
                                    break;
                                case "score":
                                    entry.score = Int32.Parse((node.NextNode as XElement).Value);
                                    break;
                            }
                        }  // end for each attribute
                        GlobalEntries.Add(entry);
                    } // end for each item

                    this.listBoxLocal.Visibility = Visibility.Visible;
                    this.listBoxGlobal.Visibility = Visibility.Visible;
                    this.newEntry.Visibility = Visibility.Collapsed;
                }
                else
                {
                    GoOffline();
                }
            }
            finally
            {
                ShowLocalHallOfFame();
            }
        }

        /// <summary>
        /// Commits the typed name. The country text is taken from inside the parentheses of the
        /// culture's English name, so "English (United States)" gives "United States"; a name
        /// without parentheses is used whole. The entry is inserted at newPosition, the list is cut
        /// back to MaxLocalScores, then sorted by score descending and re-ranked from 1.
        /// </summary>
        private void txtEnterName_LostFocus(object sender, RoutedEventArgs e)
        {
            string locale = System.Globalization.CultureInfo.CurrentCulture.EnglishName;
            string countrycode = locale.IndexOf('(') < 0 ? locale : locale.Substring(locale.IndexOf('(') + 1, locale.LastIndexOf(')') - locale.IndexOf('(')-1);
            HallOfFameEntry newEntry = new HallOfFameEntry() { id = GlobalData.LocalData.guid, name = this.txtEnterName.Text, score = this.newScore, locale=countrycode };
            GlobalData.LocalData.LocalHallOfFame.Insert(this.newPosition, newEntry);

            if (GlobalData.LocalData.LocalHallOfFame.Count > GlobalData.LocalData.MaxLocalScores)
            {
                GlobalData.LocalData.LocalHallOfFame.RemoveRange(GlobalData.LocalData.MaxLocalScores, GlobalData.LocalData.LocalHallOfFame.Count - GlobalData.LocalData.MaxLocalScores);
            }
            GlobalData.LocalData.LocalHallOfFame.Sort(delegate(HallOfFameEntry a, HallOfFameEntry b) { return b.score - a.score; });
            for (int index = 0; index < GlobalData.LocalData.LocalHallOfFame.Count; index++)
            {
                GlobalData.LocalData.LocalHallOfFame[index].rank = index + 1;
            }

            this.listBoxLocal.Visibility = Visibility.Visible;
            this.listBoxGlobal.Visibility = Visibility.Visible;


            LocalData.SaveLocalData(GlobalData.LocalData);
            SortedDictionary<string, string> attributes = new SortedDictionary<string, string>();
            attributes.Add("name", newEntry.name);
            // The score is padded to nine digits so the string values compare in numeric order: 42
            // is sent as 000000042, which sorts below 000000100.
            attributes.Add("score", newEntry.score.ToString().PadLeft(9, '0'));
            attributes.Add("locale", newEntry.locale);
            // Only a new local best at position 0 is uploaded, keyed by the device guid. Otherwise
            // the completion handler is called directly, so the global list still refreshes.
            if (newPosition == 0)
            {
                AWS.PutAttributes(domain, GlobalData.LocalData.guid, attributes);
            }
            else
            {
                AWS_OnPutAttributes(this, true, null); // fake it
            }
            this.Margin = new Thickness(this.Margin.Left, this.Margin.Top, this.Margin.Right, oldMargin);
        }

        /// <summary>
        /// Shared completion for real and simulated uploads. Success reloads the global list from
        /// depth 0, an error goes offline, and the local list is refreshed either way.
        /// </summary>
        void AWS_OnPutAttributes(object sender, bool success, Exception Error)
        {
            try
            { 
                // get the new results
                if (Error == null)
                {
                    GetGlobalHallOfFame(0);
                }
                else
                {
                    GoOffline();
                }
            }
            finally
            {
                ShowLocalHallOfFame();
            }
        }

        void HallOfFame_Loaded(object sender, RoutedEventArgs e)
        {
            listBoxLocal.ItemsSource = LocalEntries;
            listBoxGlobal.ItemsSource = GlobalEntries;
            txtEnterName.KeyDown += new KeyEventHandler(txtEnterName_KeyDown);
        }

        void HallOfFame_Unloaded(object sender, RoutedEventArgs e)
        {
            txtEnterName.KeyDown -= new KeyEventHandler(txtEnterName_KeyDown);
        }

        /// <summary>
        /// Enter moves focus onto the control, which raises LostFocus on the name box and commits
        /// the entry.
        /// </summary>
        void txtEnterName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                this.Focus();
            }
        }

        /// <summary>
        /// Queries the top 50 scores above zero, ordered by score. When the manager is busy, the
        /// thrown exception is caught and the call retries with depth+1 after 50 ms. Attempts at
        /// depths 0 to 4 each wait 200 ms first, so five busy attempts, about 1.25 s of sleeping,
        /// end in GoOffline. Other NotSupportedException messages are swallowed without a retry.
        /// </summary>
        public void GetGlobalHallOfFame(int depth)
        {
            try
            {
                if (depth < 5 && !isOffline)
                {
                    Thread.Sleep(200); //hack to try to prevent concurrency 
                    if (!AWS.IsBusy)
                    {
                        AWS.Select("select name, locale, score FROM "+domain + " WHERE score > '0' order by score desc limit 50");
                    }
                    else
                    {
                        throw new NotSupportedException("concurrent");
                    }
                }
                else
                {
                    GoOffline();
                }
            }
            catch (NotSupportedException ex)
            {
                if (ex.Message.Contains("concurrent"))
                {
                    depth++;
                    Thread.Sleep(50);
                    GetGlobalHallOfFame(depth);
                }
            }
        }

        /// <summary>
        /// The message box appears only on the first failure, and later failures stay silent.
        /// </summary>
        private void GoOffline()
        {
            if (!isOffline)
            {
                MessageBox.Show("Either you are offline or the server is having issues.  Please try again later.");
            }
            isOffline = true;
        }

        public void ShowHallOfFame()
        {
            GetGlobalHallOfFame(0);
        }

        /// <summary>
        /// Reloads saved data from storage into GlobalData.LocalData before copying it, so the
        /// table matches what was last saved.
        /// </summary>
        private void ShowLocalHallOfFame()
        {
            GlobalData.LocalData = LocalData.LoadLocalData();

            LocalEntries.Clear();
            foreach (HallOfFameEntry entry in GlobalData.LocalData.LocalHallOfFame)
            {
                LocalEntries.Add(entry);
            }

            this.listBoxLocal.Visibility = Visibility.Visible;
            this.listBoxGlobal.Visibility = Visibility.Visible;
            this.newEntry.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Gives the device a guid the first time a score is entered, and it is stored when the
        /// entry is saved. Shows the name box and hides both tables until the name is committed.
        /// </summary>
        internal void AddNewScore(int position, int score)
        {
            if (GlobalData.LocalData.guid == "" || GlobalData.LocalData.guid == null)
            {
                GlobalData.LocalData.guid = Guid.NewGuid().ToString();
            }
            this.newScore = score;
            this.newPosition = position;
            this.Visibility = Visibility.Visible;

            this.newEntry.Visibility = Visibility.Visible;
            this.txtEnterName.Focus();

            this.listBoxLocal.Visibility = Visibility.Collapsed;
            this.listBoxGlobal.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Drops the bottom margin to zero while typing, and the previous value is put back when
        /// the entry is committed.
        /// </summary>
        void txtEnterName_GotFocus(object sender, RoutedEventArgs e)
        {
            oldMargin = this.Margin.Bottom;
            this.Margin = new Thickness(this.Margin.Left, this.Margin.Top, this.Margin.Right, 0);
        }

    }
}
