/*
 * Checks the bangumi lookups against the Standin helper. Episode 5002 leads to season 3001, whose
 * info lists the episodes with cids 20005 and 20006, and each single-id lookup has its own empty
 * answer for an unknown id.
 */
using System.Collections.Generic;
using System.Linq;
using Dal;
using Mode;
using Xunit;

namespace Tests
{
    /// <summary>Bangumi: from an episode or a season to its episodes and their cids.</summary>
    public class BangumiTests
    {
        public BangumiTests() { Standin.Use(); }

        [Fact]
        public void FromAnEpisode_ToTheSeasonAndEveryEpisodesCid()
        {
            CheckResult.CheckType type;
            int season = Bilibili.EpToAnimeID(5002, out type);
            Assert.Equal(3001, season);

            BilibiliSP sp = Bilibili.GetAnimeDownString(season);
            Assert.Equal("测试番剧", sp.Title);
            Assert.Equal("一部用于测试的番剧两话", sp.Description);
            Assert.EndsWith("season3001.png", sp.Cover);
            Assert.Equal(1, sp.IsFinish);
            // Episodes holds untyped dictionaries, so each cid is cast and converted before
            // comparing.
            Assert.Equal(new[] { 20005, 20006 }, sp.Episodes.Cast<Dictionary<string, object>>().Select(e => System.Convert.ToInt32(e["cid"])));

            Assert.Equal(10005, Bilibili.GetAvForMovieID(4001));
            Assert.Equal(20006, Bilibili.getAnimeCIDForAnimeIDAndEpisodeID(3001, 5002));
            Assert.Equal("测试番剧", Bilibili.GetBangumiMediaInfo(3001)["season_title"]);
        }

        [Fact]
        public void UnknownIds_GiveEachMethodsNoAnswer()
        {
            CheckResult.CheckType type;
            // For unknown ids, EpToAnimeID gives -2, the object-returning calls give null, and the
            // numeric lookups give 0, so callers must test each one differently.
            Assert.Equal(-2, Bilibili.EpToAnimeID(9, out type));
            Assert.Null(Bilibili.GetAnimeDownString(9));
            Assert.Equal(0, Bilibili.GetAvForMovieID(9));
            Assert.Equal(0, Bilibili.getAnimeCIDForAnimeIDAndEpisodeID(3001, 9));
            Assert.Null(Bilibili.GetBangumiMediaInfo(9));
        }
    }
}
