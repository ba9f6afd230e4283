/*
 * Runs a call-and-response drum game: the cat plays a sequence of bass and snare beats on a
 * per-frame timer, then the player repeats it by touching the red (bass) and blue (snare) pads.
 * Shared state in isPlayerTurn, IsMenu, catProgress, catWait and prevTime decides which side is
 * active and when the next cat beat sounds. After a full correct repeat, ExpandCatPattern is
 * called and the cat restarts after a two-second pause. A wrong beat calls Fail, which returns to
 * the menu and may pass the score to the hall-of-fame control. Sounds and pad handlers are
 * attached on Loaded and detached on Unloaded.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;

namespace CopyCat
{
    public partial class PhonePage1 : PhoneApplicationPage
    {
        Pattern pattern = new Pattern();
        DateTime prevTime = DateTime.Now;
        /// <summary>
        /// Seconds that must pass since prevTime before the cat's next step; 2 gives a lead-in
        /// before the first beat, and later values come from catDelays.
        /// </summary>
        double catWait;
        /// <summary>
        /// Index of the next beat in pattern.catPattern for the cat to play; reaching Count hands
        /// the turn to the player.
        /// </summary>
        int catProgress;
        Storyboard HeadBob;
        /// <summary>
        /// isPlayerTurn stops the cat and lets the pads count, while IsMenu pauses the cat loop
        /// whenever the menu is shown.
        /// </summary>
        bool isPlayerTurn;
        Random rand = new Random();
        public bool IsMenu = true;
        /// <summary>
        /// Fail messages, where {0} is filled with the beat count of the cat pattern.
        /// </summary>
        string[] failchats = {"You only got {0} beats, too bad.", "Get more than {0} next time.", "Only {0}?  How sad.", "Good job! {0} beats!", "{0} beats is not so great.", "Nice! {0} beats!", "{0}? YOU FAIL!", "{0}? I've seen better."};
        
        public PhonePage1()
        {
            InitializeComponent();

            // NextDouble is uniform in [0,1), so roughly 90% of page creations show adControl and
            // the rest show adduplex.
            if( rand.NextDouble() > 0.1)
            {
                adControl.Visibility = Visibility.Visible;
                adduplex.Visibility = Visibility.Collapsed;
            }
            else
            {
                adControl.Visibility = Visibility.Collapsed;
                adduplex.Visibility = Visibility.Visible;
            }

            this.Loaded += new RoutedEventHandler(PhonePage1_Loaded);
            this.Unloaded += new RoutedEventHandler(PhonePage1_Unloaded);
            btnHallOfFame.Click += new RoutedEventHandler(btnHallOfFame_Click);
            aboutBtn.Click += new RoutedEventHandler(aboutBtn_Click);

            pattern.ExpandCatPattern();
            catWait = 2;
            chatbubble.Visibility = Visibility.Collapsed;

            // Settings must be loaded before the mute box is set, and the handlers are attached
            // afterwards so this initial assignment does not trigger a save.
            GlobalData.LocalData = LocalData.LoadLocalData();
            muteCheckBox.IsChecked = GlobalData.LocalData.IsMuted;
            muteCheckBox.Checked += new RoutedEventHandler(muteCheckBox_Checked);
            muteCheckBox.Unchecked += new RoutedEventHandler(muteCheckBox_Checked);
        }

        /// <summary>
        /// Serves both Checked and Unchecked, and writes settings to storage only when the box
        /// differs from the stored flag.
        /// </summary>
        void muteCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            bool val = muteCheckBox.IsChecked.Value;
            if (val != GlobalData.LocalData.IsMuted)
            {
                GlobalData.LocalData.IsMuted = val;
                LocalData.SaveLocalData(GlobalData.LocalData);
            }
        }

        /// <summary>
        /// Back first closes an open overlay, checking the hall of fame before about, and cancels
        /// navigation; only with neither open does the page handle Back normally.
        /// </summary>
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            if (hallOfFame.Visibility == Visibility.Visible)
            {
                hallOfFame.Visibility = System.Windows.Visibility.Collapsed;
                e.Cancel = true;
                return;
            }

            if (aboutScreen.Visibility == Visibility.Visible)
            {
                aboutScreen.Visibility = System.Windows.Visibility.Collapsed;
                e.Cancel = true;
                return;
            }
            base.OnBackKeyPress(e);
        }


        private void btnHallOfFame_Click(object sender, RoutedEventArgs e)
        {
            hallOfFame.Visibility = Visibility.Visible;
            hallOfFame.ShowHallOfFame();
        }

        private void aboutBtn_Click(object sender, RoutedEventArgs e)
        {
            aboutScreen.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Called on every rendered frame. The cat acts only outside the menu and the player's
        /// turn, once more than catWait seconds have passed since the last beat. The delay stored
        /// with a beat becomes the wait before the following step: with catPattern [0,1] and
        /// catDelays [0.5,0.3], bass sounds after 2 s, snare 0.5 s later, and 0.3 s after that the
        /// turn passes to the player.
        /// </summary>
        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            DateTime catTime = DateTime.Now;
            if (!isPlayerTurn && !this.IsMenu && (catTime - prevTime).TotalSeconds > this.catWait)
            {
                if (catProgress < pattern.catPattern.Count)
                {

                    int drum = pattern.catPattern[this.catProgress];
                    this.catWait = pattern.catDelays[this.catProgress];
                    catProgress++;
                    if (drum == 0)
                    {
                        pr.Begin();
                        HeadBob.Begin();
                        if (!GlobalData.LocalData.IsMuted)
                        {
                            bassDrum.CreateInstance().Play();
                        }
                    }
                    else
                    {
                        pb.Begin();
                        HeadBob.Begin();
                        if (!GlobalData.LocalData.IsMuted)
                        {
                            snareDrum.CreateInstance().Play();
                        }
                    }
                    // prevTime moves only when a beat plays, so the hand-over check is measured
                    // from the last beat.
                    prevTime = catTime;
                }
                else
                {
                    //cat is done, player's turn.
                    isPlayerTurn = true;

                    // isPlayerTurn was set just above, so this branch fires once per round; the
                    // bubble prompts the player with a random taunt.
                    chatbubble.Visibility = Visibility.Visible;
                    string[] chats = new string[] { "You think you can do that?", "Now lets see your crazy beats!", "I'd like you see you try doing that.", "You got nuthin on that rythm.", "Prove to me you have the skillz.", "Don't give up yet.", "Put some effort into it." };
                    chatText.Text = chats[rand.Next(chats.Length)];
                }
            }
        }

        SoundEffect bassDrum;
        SoundEffect snareDrum;

        /// <summary>
        /// Red pad plays the bass beat, value 0. Touches count only during the player's turn.
        /// ValidatePlayerPattern checks the beat, and once IsPlayerDone is true the next round is
        /// prepared with the same two-second lead-in as a new game.
        /// </summary>
        private void playerRed_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            if (isPlayerTurn)
            {
                if (!GlobalData.LocalData.IsMuted)
                {
                    bassDrum.CreateInstance().Play();
                }
                headbob.Begin();
                pr.Begin();
                if (!pattern.ValidatePlayerPattern(0))
                {
                    Fail();
                }
                if (pattern.IsPlayerDone)
                {
                    isPlayerTurn = false;
                    pattern.ExpandCatPattern();
                    catProgress = 0;
                    catWait = 2;
                    prevTime = DateTime.Now;
                    chatbubble.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Ends the run, with the cat pattern's length reported as the score. The menu returns and
        /// IsMenu halts the cat loop. A position below MaxLocalScores earns a local hall-of-fame
        /// slot, so the control opens its name entry.
        /// </summary>
        public void Fail()
        {
            chatbubble.Visibility = Visibility.Visible;
            chatText.Text = String.Format(failchats[rand.Next(failchats.Length)], pattern.catPattern.Count);
            menu.Visibility = Visibility.Visible;
            muteCheckBox.Visibility = Visibility.Visible;
            IsMenu = true;
            isPlayerTurn = false;
            int position = GlobalData.LocalData.GetPositionInHallOfFame(pattern.catPattern.Count);
            if (position < GlobalData.LocalData.MaxLocalScores)
            {
                hallOfFame.AddNewScore(position, pattern.catPattern.Count);
            }

        }

        /// <summary>
        /// Blue pad mirrors the red one, using the snare sound, the pb animation and beat value 1.
        /// </summary>
        private void playerBlue_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            if (isPlayerTurn)
            {
                if (!GlobalData.LocalData.IsMuted)
                {
                    snareDrum.CreateInstance().Play();
                }
                headbob.Begin();
                pb.Begin();
                if (!pattern.ValidatePlayerPattern(1))
                {
                    Fail();
                }
                if (pattern.IsPlayerDone)
                {
                    isPlayerTurn = false;
                    pattern.ExpandCatPattern();
                    catProgress = 0;
                    catWait = 2;
                    prevTime = DateTime.Now;
                    chatbubble.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Sound effects are decoded from the bundled WAV files, and the using blocks dispose the
        /// streams right after FromStream builds each effect. Handlers attached here are removed in
        /// Unloaded, so the per-frame callback and the pads stop when the page leaves.
        /// </summary>
        private void PhonePage1_Loaded(object sender, RoutedEventArgs e)
        {
            using (Stream kick = TitleContainer.OpenStream("kickdrum7.wav"))
            using (Stream snare = TitleContainer.OpenStream("snaredrum1.wav"))
            {
                bassDrum = SoundEffect.FromStream(kick);
                snareDrum = SoundEffect.FromStream(snare);
            }

            playerBlue.ManipulationStarted += new EventHandler<ManipulationStartedEventArgs>(playerBlue_ManipulationStarted);
            playerRed.ManipulationStarted += new EventHandler<ManipulationStartedEventArgs>(playerRed_ManipulationStarted);
            // The cat's head animation is taken from page resources, while the pad handlers start
            // the headbob field instead.
            HeadBob = Resources["headbob"] as Storyboard;
            CompositionTarget.Rendering += new EventHandler(CompositionTarget_Rendering);
            this.btnTutorial.Click += new RoutedEventHandler(btnTutorial_Click);
            this.startbtn.Click += new RoutedEventHandler(startbtn_Click);
            chatbubble.Visibility = Visibility.Visible;
            chatText.Text = "Hi!";
        }

        private void PhonePage1_Unloaded(object sender, RoutedEventArgs e)
        {
            playerBlue.ManipulationStarted -= new EventHandler<ManipulationStartedEventArgs>(playerBlue_ManipulationStarted);
            playerRed.ManipulationStarted -= new EventHandler<ManipulationStartedEventArgs>(playerRed_ManipulationStarted);
            CompositionTarget.Rendering -= new EventHandler(CompositionTarget_Rendering);
            this.btnTutorial.Click -= new RoutedEventHandler(btnTutorial_Click);
            this.startbtn.Click -= new RoutedEventHandler(startbtn_Click);
        }

        /// <summary>
        /// Starts a fresh game: ClearPattern and then ExpandCatPattern build a new cat pattern, the
        /// menu and overlays hide, and the cat begins after a two-second wait measured from now.
        /// </summary>
        void startbtn_Click(object sender, RoutedEventArgs e)
        {
            pattern.ClearPattern();
            pattern.ExpandCatPattern();
            menu.Visibility = Visibility.Collapsed;
            muteCheckBox.Visibility = Visibility.Collapsed;
            catWait = 2;
            catProgress = 0;
            IsMenu = false;
            isPlayerTurn = false;
            prevTime = DateTime.Now;
            chatbubble.Visibility = Visibility.Collapsed;
            hallOfFame.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Plays the tutorial storyboard and leaves game state unchanged.
        /// </summary>
        void btnTutorial_Click(object sender, RoutedEventArgs e)
        {
            tutorial.Begin();
        }
    }
}
