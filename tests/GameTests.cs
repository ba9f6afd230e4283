/*
 * Exercises the game's rules and storage with xUnit. A Pattern grows one beat per ExpandCatPattern
 * call and accepts the player's taps only in the cat's order, reporting IsPlayerDone once every
 * beat has been matched. LocalData round-trips through a LocalData.xml file in the user's isolated
 * store. AppSettings writes and reads objects and strings there, and answers an empty file name
 * with false, null or an empty string instead of throwing. Storage tests delete the files they
 * create, so later tests start clean.
 */
using System.IO.IsolatedStorage;
using CopyCat;
using Xunit;

namespace Tests
{
    public class PatternTests
    {
        [Fact]
        public void RepeatingThePatternEndsThePlayersTurn()
        {
            Pattern pattern = new Pattern();
            for (int i = 0; i < 4; i++)
                pattern.ExpandCatPattern();

            // IsPlayerDone must stay false before every tap and turn true only after the last of
            // the four matching taps.
            for (int i = 0; i < pattern.catPattern.Count; i++)
            {
                Assert.False(pattern.IsPlayerDone);
                Assert.True(pattern.ValidatePlayerPattern(pattern.catPattern[i]));
            }
            Assert.True(pattern.IsPlayerDone);
        }

        [Fact]
        public void AWrongTapIsRefused()
        {
            Pattern pattern = new Pattern();
            pattern.ExpandCatPattern();

            // 1 - beat differs from the beat for any integer beat, so this tap is always wrong,
            // and a refused tap leaves the player not done.
            Assert.False(pattern.ValidatePlayerPattern(1 - pattern.catPattern[0]));
            Assert.False(pattern.IsPlayerDone);
        }

        [Fact]
        public void ExpandingAddsABeatAndStartsThePlayerAgain()
        {
            Pattern pattern = new Pattern();
            pattern.ExpandCatPattern();
            pattern.ValidatePlayerPattern(pattern.catPattern[0]);

            // Expanding after a correct tap resets the player's progress, so the next check is
            // against beat 0 again, not beat 1.
            pattern.ExpandCatPattern();

            Assert.Equal(2, pattern.catPattern.Count);
            Assert.Equal(2, pattern.catDelays.Count);
            // Each new beat comes with a delay of either 0.7 or 0.3, and catDelays grows in step
            // with catPattern.
            Assert.Contains(pattern.catDelays[1], new[] { 0.7, 0.3 });
            Assert.False(pattern.IsPlayerDone);
            Assert.True(pattern.ValidatePlayerPattern(pattern.catPattern[0]));
            Assert.False(pattern.IsPlayerDone);
            Assert.True(pattern.ValidatePlayerPattern(pattern.catPattern[1]));
            Assert.True(pattern.IsPlayerDone);
        }
    }

    public class LocalDataTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this runs before each one and removes any
        /// saved file left behind.
        /// </summary>
        public LocalDataTests()
        {
            IsolatedStorageFile.GetUserStoreForApplication().DeleteFile("LocalData.xml");
        }

        [Fact]
        public void SavedDataLoadsBack()
        {
            LocalData data = new LocalData() { IsMuted = true, guid = "player-1" };
            data.LocalHallOfFame.Add(new HallOfFameEntry() { rank = 0, id = "player-1", name = "Tom", score = 12, locale = "US" });

            LocalData.SaveLocalData(data);
            LocalData loaded = LocalData.LoadLocalData();
            IsolatedStorageFile.GetUserStoreForApplication().DeleteFile("LocalData.xml");

            Assert.True(loaded.IsMuted);
            Assert.Equal("player-1", loaded.guid);
            HallOfFameEntry entry = Assert.Single(loaded.LocalHallOfFame);
            Assert.Equal("Tom", entry.name);
            Assert.Equal(12, entry.score);
            Assert.Equal("US", entry.locale);
        }

        [Fact]
        public void WithNoFileAFreshInstanceLoads()
        {
            LocalData loaded = LocalData.LoadLocalData();

            Assert.NotNull(loaded);
            Assert.False(loaded.IsMuted);
            Assert.Empty(loaded.LocalHallOfFame);
            Assert.Equal(10, loaded.MaxLocalScores);
        }

        [Fact]
        public void PositionCountsTheEntriesScoringAtLeastAsMuch()
        {
            LocalData data = new LocalData();
            foreach (int score in new[] { 9, 5, 5, 2 })
                data.LocalHallOfFame.Add(new HallOfFameEntry() { score = score });

            // With scores 9, 5, 5 and 2, none reach 10, three are at least 5 and all four are at
            // least 1, giving 0, 3 and 4.
            Assert.Equal(0, data.GetPositionInHallOfFame(10));
            Assert.Equal(3, data.GetPositionInHallOfFame(5));
            Assert.Equal(4, data.GetPositionInHallOfFame(1));
        }
    }

    public class AppSettingsTests
    {
        [Fact]
        public void AnObjectComesBackFromStorage()
        {
            HallOfFameEntry entry = new HallOfFameEntry() { name = "Ann", score = 7 };

            Assert.True(AppSettings.CreateObjectIntoIsolatedStorage<HallOfFameEntry>(entry, "entry.xml"));
            HallOfFameEntry loaded = AppSettings.RetrieveObjectFromIsolatedStorage<HallOfFameEntry>("entry.xml");
            IsolatedStorageFile.GetUserStoreForApplication().DeleteFile("entry.xml");

            Assert.Equal("Ann", loaded.name);
            Assert.Equal(7, loaded.score);
        }

        [Fact]
        public void AStringComesBackAsItWasSaved()
        {
            Assert.True(AppSettings.SaveStringIntoIsolatedStorage("hello", "text.txt"));
            string loaded = AppSettings.RetrieveStringIntoIsolatedStorage("text.txt");
            IsolatedStorageFile.GetUserStoreForApplication().DeleteFile("text.txt");

            Assert.Equal("hello", loaded);
        }

        [Fact]
        public void AnEmptyFileNameIsRefused()
        {
            // An empty name is reported through the return value rather than an exception: false
            // for saves, null for an object read and an empty string for a string read.
            Assert.False(AppSettings.CreateObjectIntoIsolatedStorage<HallOfFameEntry>(new HallOfFameEntry(), ""));
            Assert.False(AppSettings.SaveStringIntoIsolatedStorage("hello", ""));
            Assert.Null(AppSettings.RetrieveObjectFromIsolatedStorage<HallOfFameEntry>(""));
            Assert.Equal("", AppSettings.RetrieveStringIntoIsolatedStorage(""));
        }
    }
}
