/*
 * Runs whole levels through the simulated engine and checks how the board behaves. Each test
 * builds a level with Run (by level number, Christmas level or intro with saved prefs) and feeds
 * it swipes, clicks and timed waits as text commands. It then asserts on tiles, the player, saved
 * progress and the active scene. Board, Player and At look up the live controllers through
 * Run.Find on every read, so they follow whichever level the latest Run built. Grid positions are
 * compared after OnBoard undoes the board's rotation, with a 0.01 tolerance. Every test ends by
 * requiring Engine.Exceptions to be empty, so any exception the engine recorded during the run
 * fails it.
 */
using System.Linq;
using System.Reflection;
using Assets.Scripts;
using Assets.Scripts.Game;
using Assets.Scripts.Game.VO;
using Assets.Scripts.Utils;
using Scripts.Game;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class BoardTests
    {
        /// <summary>
        /// Looked up on every read rather than cached, because one test can build several levels in
        /// turn.
        /// </summary>
        private static BoardController Board
        {
            get { return Run.Find<BoardController>(); }
        }

        private static PlayerController Player
        {
            get { return Run.Find<PlayerController>(); }
        }

        /// <summary>
        /// The id of the tile the player stands on.
        /// </summary>
        private static int At
        {
            get { return Board.GetCurrentTile().Id; }
        }

        /// <summary>
        /// Tiles are found by object name, so Tile(4) reads the TileController on the object named
        /// Tile4.
        /// </summary>
        private static TileController Tile(int id)
        {
            return Run.Obj("Tile" + id).GetComponent<TileController>();
        }

        /// <summary>
        /// Passes when the points are less than 0.01 apart. The failure message prints both through
        /// Vector3.ToString with two decimals.
        /// </summary>
        private static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.True(Vector3.Distance(expected, actual) < 0.01f, expected + " != " + actual);
        }

        /// <summary>
        /// Checks that the player is at grid cell (x, z) with y fixed at 0.5, comparing in board
        /// space through OnBoard.
        /// </summary>
        private static void PlayerOn(float x, float z)
        {
            Near(new Vector3(x, 0.5f, z), OnBoard(Run.Obj("Player").transform.position));
        }

        /// <summary>
        /// A world position in the board's grid space: the board container is turned, not moved.
        /// </summary>
        private static Vector3 OnBoard(Vector3 world)
        {
            // Applying the inverse rotation maps a world point back into grid space. For example,
            // if the container were turned 45° about y, world (0.707, 0, 0.707) would map back to
            // cell (0, 0, 1).
            return Quaternion.Inverse(Run.Obj("BoardContainer").transform.rotation) * world;
        }

        /// <summary>
        /// GetComponent gives null when the object has no Button, and reading interactable then
        /// throws.
        /// </summary>
        private static bool Interactable(string button)
        {
            return Run.Obj(button).GetComponent<Button>().interactable;
        }

        /// <summary>
        /// A prefs pair that sets UserData.IsUndoIntroducedKey to 1, passed to Run.Prefs by tests
        /// that start with undo already introduced.
        /// </summary>
        private static readonly (string, int) UndoKnown = (UserData.IsUndoIntroducedKey, 1);

        [Fact]
        public void LevelBuiltFromData_TilesExitTeleportColoursThemeSceneryCamera_StartTileRisesWithPlayer()
        {
            // Starts from the intro with the intro marked passed and both current and last level
            // at 25.
            Run run = Run.Intro(Run.Prefs(("isIntroLevelPassed", 1), ("currentLevel", 25), ("lastLevel", 25)));
            // After 3.5 s the player is still a child of Tile1, and Tile1 is still below y = -0.5
            // while it rises.
            run.Do("click ChristmasCloseButton", "click PlayButton", "wait 3.5");
            Transform player = Run.Obj("Player").transform;
            Assert.Same(Run.Obj("Tile1").transform, player.parent);
            Assert.True(Run.Obj("Tile1").transform.position.y < -0.5f);

            // Two more seconds end the rise: the player is unparented and stands on Tile1 at cell
            // (0, 1).
            run.Do("wait 2");
            Assert.Null(player.parent);
            PlayerOn(0f, 1f);
            Assert.Equal(1, At);
            // Expected grid cells of this level. Tile2 and Tile3 are two cells apart at x = 1 and
            // x = 3, and the exit sits at (4, 0), beside Tile4.
            foreach ((string name, Vector3 at) in new[] { ("Tile1", new Vector3(0, 0, 1)), ("Tile2", new Vector3(1, 0, 1)),
                ("Tile3", new Vector3(3, 0, 1)), ("Tile4", new Vector3(4, 0, 1)), ("ExitTile(Clone)", new Vector3(4, 0, 0)) })
            {
                Near(at, OnBoard(Run.Obj(name).transform.position));
            }
            Assert.True(Run.Shown("FirstBlock") && Run.Shown("SecondBlock"));
            Assert.True(Board.IsPuzzleSolved);
            // Only Tile2 and Tile3 show a teleport marker, and the two markers share a name.
            Assert.True(Tile(2).TeleportMarker.activeSelf && Tile(3).TeleportMarker.activeSelf && !Tile(1).TeleportMarker.activeSelf);
            Assert.Equal(Tile(2).TeleportMarker.name, Tile(3).TeleportMarker.name);
            // Plain tiles, the exit and the column are expected to carry the theme-1 materials.
            Assert.Equal("Theme1Tile", Run.Obj("Tile4").GetComponent<Renderer>().material.name);
            Assert.Equal("Theme1Finish", Run.Obj("ExitTile(Clone)").GetComponent<Renderer>().material.name);
            Assert.Equal("Theme1Column", Run.Obj("Column").GetComponent<Renderer>().material.name);
            Assert.True(Run.Shown("level26(Clone)"));

            // The camera looks at the middle of the turned board.
            Transform camera = Run.Obj("MainCamera").transform;
            // Follows the camera's forward ray down to the y = 0 plane. For a camera at y = 10
            // with forward.y = -0.5, the ratio is -20, so seen = position + 20·forward, whose y is
            // 10 - 10 = 0. The expected point is in world space.
            Vector3 seen = camera.position - camera.forward * (camera.position.y / camera.forward.y);
            Near(new Vector3(1.061f, 0f, 2.121f), seen);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void SwipesQueue_BlockedMovesBounce_PickerPickedAndThrownIntoHoleOpensExitBlock()
        {
            Run run = Run.Level(19);
            // The first swipe down leaves the player on tile 1, and the puzzle is not yet solved.
            run.Swipe("down");
            Assert.Equal(1, At);
            Assert.False(Board.IsPuzzleSolved);

            // Three swipes are sent before the wait. After it the player is on tile 2 holding the
            // colour picker, and the tile left behind is inactive and hidden.
            run.Do("swipe left", "swipe right", "swipe up", "wait 1");
            Assert.Equal(2, At);
            Assert.True(Player.HasColorPicker());
            Assert.False(Tile(1).IsActive());
            Assert.False(Run.Shown("Tile1"));

            // Left then down carry the picker onto tile 3 and into tile 4's hole. ColorPicker10
            // becomes a child of Tile4, whose model is no longer a hole but keeps
            // IsColorHoleOrigin, and SecondBlock hides.
            run.Do("swipe left", "swipe down", "wait 2");
            Assert.Equal(3, At);
            Assert.False(Player.HasColorPicker());
            Assert.Same(Run.Obj("Tile4").transform, Run.Obj("ColorPicker10").transform.parent);
            TileVO hole = Tile(4).GetModel();
            Assert.True(!hole.IsColorHole && hole.IsColorHoleOrigin);
            Assert.True(Board.IsPuzzleSolved);
            Assert.False(Run.Shown("SecondBlock"));
            // The moves so far are expected to count as two steps, both on the solution path.
            Assert.Equal(2, Board.StepNumber);
            Assert.True(Board.IsOriginalPath());
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void ExitLiftsPlayer_ProgressAndBoardHintAdvance_RateThenSpinningCard_NextLevelBuilt()
        {
            Run run = Run.Level(9);
            // Reads the private currentRT field by reflection to keep this level's screenshot
            // texture for the check at the end.
            FieldInfo screenshot = typeof(GameController).GetField("currentRT", BindingFlags.NonPublic | BindingFlags.Instance);
            RenderTexture first = (RenderTexture)screenshot.GetValue(Run.Find<GameController>());
            // Uses the Object != operator rather than Assert.NotNull, so the later first == null
            // check can see the texture destroyed.
            Assert.True(first != null);
            // Reaching the exit parents the player to the exit tile. Progress moves to 10 at once,
            // the board hint for level 9 is marked received, and one hint becomes available.
            run.Swipe("right", "up");
            Assert.Same(Run.Obj("ExitTile(Clone)").transform, Run.Obj("Player").transform.parent);
            Assert.Equal((10, 10), (Run.User.SelectedLevel, Run.User.LastLevel));
            Assert.True(Run.User.GetBoardHintReceived(9));
            Assert.Equal(1, Run.User.HintsAvailable);

            // After 2 s the player has been lifted above y = 4 and the rate popup shows.
            run.Do("wait 2");
            Assert.True(Run.Obj("Player").transform.position.y > 4f);
            Assert.True(Run.Shown("RatePopup"));
            // Dismissing the rate popup leads to the level-complete scene, with the screenshot set
            // and the card scaled back to 1.
            run.Do("click RateLaterButton", "wait 2");
            Assert.True(Run.Shown("LevelCompleteScene"));
            Assert.NotNull(Run.Obj("Screenshot").GetComponent<RawImage>().texture);
            Near(Vector3.one, Run.Obj("Palaroid").transform.localScale);

            // Next builds the following level in GameScene: its title names level 11, the player
            // starts on tile 1 at (0, 0), and Tile4 is a colour hole.
            run.Do("click NextButton", "wait 2");
            Assert.False(Run.Shown("LevelCompleteScene"));
            Assert.Equal("Level 11 - Colours", Run.Find<PopupManager>().LoadingTitle.text);
            Assert.Equal("GameScene", Engine.ActiveScene);
            Assert.Equal(1, At);
            Assert.True(Tile(4).GetModel().IsColorHole);
            PlayerOn(0f, 0f);
            // The next level's screenshot replaced the first, which is freed.
            Assert.True(first == null);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void Finish_EveryTwentiethLevelGoesToMap_LastLevelEndsTheGame()
        {
            Run run = Run.Level(19);
            // The winning swipes for level 19, followed by 3 s for the exit sequence.
            run.Swipe("left", "left", "down", "right").Do("wait 3");
            Assert.True(Run.Shown("RatePopup"));
            // Finishing level 19 sets progress to 20, and Next goes to MapScene instead of another
            // board.
            run.Do("click RateLaterButton", "wait 2", "click NextButton", "wait 2");
            Assert.Equal("MapScene", Engine.ActiveScene);
            Assert.Equal((20, 20), (Run.User.SelectedLevel, Run.User.LastLevel));

            // Level 99 is the last one. Passing it sets IsGamePassed and logs the completion
            // event, while both level counters stay at 99.
            run = Run.Level(99);
            run.Swipe("up", "up").Do("wait 3");
            Assert.True(Run.User.IsGamePassed);
            Assert.Equal((99, 99), (Run.User.SelectedLevel, Run.User.LastLevel));
            Assert.Contains("progression Complete Level99pack0", GameAnalyticsSDK.GameAnalytics.Events);
            run.Do("click NextButton", "wait 2");
            Assert.Equal("MapScene", Engine.ActiveScene);
            // Once the map scene is loaded, GesturesController must have no handlers left on
            // either listener.
            Assert.Null(Run.Handlers(typeof(GesturesController), "BackButtonListener"));
            Assert.Null(Run.Handlers(typeof(GesturesController), "SwipeListener"));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void LeavingPathAtLevel3ForcesUndo_UndoReversesOneStepOnly()
        {
            Run run = Run.Level(3);
            // Swiping up leaves the solution path. This shows the undo blocker and glow and
            // records undo as introduced.
            run.Swipe("up");
            Assert.False(Board.IsOriginalPath());
            Assert.True(Run.Shown("UndoBlocker") && Run.Shown("UndoGlow"));
            Assert.True(Run.User.IsUndoIntroduced);
            // The blocker does not stop moves: a swipe right still reaches tile 4.
            run.Swipe("right");
            Assert.Equal(4, At);

            // One undo returns the player from tile 4 to tile 1 at (0, 0), reactivates Tile1 and
            // clears the blocker and glow.
            run.Do("click UndoButton", "wait 1");
            Assert.Equal(1, At);
            Assert.True(Tile(1).IsActive());
            Assert.False(Run.Shown("UndoBlocker") || Run.Shown("UndoGlow"));
            PlayerOn(0f, 0f);

            // After two rights and two undos the player is on tile 2, and undo can no longer be
            // pressed.
            run.Swipe("right", "right");
            Assert.True(Interactable("UndoButton"));
            run.Do("click UndoButton", "wait 1", "click UndoButton", "wait 1");
            Assert.Equal(2, At);
            Assert.False(Interactable("UndoButton"));

            // Undo on the solution path steps back along it: the hint stays.
            run = Run.Level(4, Run.Prefs(("hintsAvailable", 1))).Do("click HintButton").Swipe("up", "up").Do("click UndoButton", "wait 2");
            Assert.Equal(1, Board.StepNumber);
            Assert.True(Board.IsOriginalPath());
            Assert.Contains(Engine.Objects, o => o.name == "HintParticle(Clone)");
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void Undo_NotBelowLevel3NorOnFilledHole_BridgeStepLowersItsTiles_SlideAndTeleportStepsGoBack()
        {
            // At level 2 neither undo nor hint can be pressed after a move.
            Run.Level(2).Swipe("up");
            Assert.False(Interactable("UndoButton") || Interactable("HintButton"));

            // Christmas level 0: three rights reach tile 5 and solve the puzzle, and undo is then
            // unavailable.
            Run.Christmas(0).Swipe("right", "right", "right");
            Assert.Equal(5, At);
            Assert.True(Board.IsPuzzleSolved);
            Assert.False(Interactable("UndoButton"));

            // Level 35: a right swipe raises Tile3. Undo returns to tile 1, where Tile3 is lowered
            // again and Tile2 stays active.
            Run run = Run.Level(35).Swipe("right");
            Assert.True(Tile(3).IsActive());
            run.Do("click UndoButton", "wait 1");
            Assert.Equal(1, At);
            Assert.True(Tile(2).IsActive() && !Tile(3).IsActive());

            // Level 15: a single right swipe carries the player over tiles 2 and 3 to tile 4 and
            // deactivates both. Undo brings both back.
            run = Run.Level(15).Swipe("right");
            Assert.Equal(4, At);
            Assert.False(Tile(2).IsActive() || Tile(3).IsActive());
            run.Do("click UndoButton", "wait 2");
            Assert.Equal(1, At);
            Assert.True(Tile(2).IsActive() && Tile(3).IsActive());

            // Level 5: the hint bulb is hidden after the move. After undo it shows again, half a
            // unit above Tile2.
            run = Run.Level(5).Swipe("right").Do("wait 1");
            Assert.False(Run.Shown("HintBulb"));
            run.Do("click UndoButton", "wait 1.5");
            Assert.Equal(1, At);
            Assert.True(Run.Shown("HintBulb"));
            Near(Run.Obj("Tile2").transform.position + new Vector3(0f, 0.5f, 0f), Run.Obj("HintBulb").transform.position);

            // Level 25 is the teleport layout of the first test. Right lands on tile 3, and undo
            // returns the player to tile 1 at (0, 1) with Tile2 still active.
            run = Run.Level(25).Swipe("right");
            Assert.Equal(3, At);
            run.Do("click UndoButton", "wait 2");
            Assert.Equal(1, At);
            Assert.True(Tile(2).IsActive());
            PlayerOn(0f, 1f);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void Balls_OneRollsIntoItsHole_AnotherStopsOnLastFreeTile_UndoRollsItBack()
        {
            // Christmas level 5: after one right swipe, ColorBall4 is recorded on Tile10.
            Run.Christmas(5).Swipe("right");
            Assert.Equal(4, At);
            Assert.Same(Run.Obj("ColorBall4").GetComponent<ColorBallVO>(), Tile(10).GetColorBall());
            Assert.Empty(Engine.Exceptions);

            // Christmas level 10: the third swipe drops ColorBall4 into tile 6's hole, which
            // removes the ball and fills the hole. Undo then steps back to tile 3 while the puzzle
            // stays solved.
            Run run = Run.Christmas(10).Swipe("left", "down", "down");
            Assert.Equal(4, At);
            Assert.True(Board.IsPuzzleSolved);
            Assert.False(Tile(6).GetModel().IsColorHole);
            Assert.DoesNotContain(Engine.Objects, o => o.name == "ColorBall4");
            run.Do("click UndoButton", "wait 1");
            Assert.Equal(3, At);
            Assert.True(Board.IsPuzzleSolved);

            // ColorBall5 stops on Tile7 both in the tile's record and in position.
            run.Swipe("down", "right");
            ColorBallVO ball = Run.Obj("ColorBall5").GetComponent<ColorBallVO>();
            Assert.Equal(5, At);
            Assert.Same(ball, Tile(7).GetColorBall());
            Near(Run.Obj("Tile7").transform.position, ball.transform.position);

            // Undo moves the ball back, clearing Tile7's record and putting it on Tile5's
            // position.
            run.Do("click UndoButton", "wait 1");
            Assert.Equal(4, At);
            Assert.Null(Tile(7).GetColorBall());
            Assert.Same(ball, Tile(5).GetColorBall());
            Near(Run.Obj("Tile5").transform.position, ball.transform.position);

            run.Swipe("right", "down").Do("wait 3");
            Assert.True(Run.User.IsChristmasPackPassed);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void RestartAndLossRestoreBoardAndPlayer_FailuresCounted_CrossPromoAtTenth()
        {
            // Starts with 7 recorded failures. The first restart makes 8, the second 9 and the
            // loss at the end 10, the count at which the cross-promo popup is expected.
            Run run = Run.Level(89, Run.Prefs(UndoKnown, (UserData.LevelFailedKey, 7)));
            run.Swipe("down");
            Assert.True(Player.HasColorPicker());
            // The 2.5 s wait lets the restart finish. The player is back on tile 1 at step 0
            // without the picker, and ColorPicker10 is back on Tile2's placeholder.
            run.Do("click RestartButton", "wait 2.5");
            Assert.Equal(1, At);
            Assert.Equal(0, Board.StepNumber);
            Assert.False(Player.HasColorPicker());
            Assert.True(Tile(1).IsActive());
            Assert.Same(Tile(2).ColorPickerPlaceholder.transform, Run.Obj("ColorPicker10").transform.parent);
            Assert.Equal(8, PlayerPrefs.GetInt(UserData.LevelFailedKey));

            run.Swipe("down", "left");
            Assert.True(Board.IsPuzzleSolved);
            // A restart after solving restores the unfilled hole and both exit blocks.
            run.Do("click RestartButton", "wait 2.5");
            Assert.False(Board.IsPuzzleSolved);
            Assert.True(Tile(4).GetModel().IsColorHole && Run.Shown("Hole10"));
            Assert.True(Run.Shown("FirstBlock") && Run.Shown("SecondBlock"));
            Assert.Same(Tile(2).ColorPickerPlaceholder.transform, Run.Obj("ColorPicker10").transform.parent);

            // This sequence loses the level. After 3 s the player is back on tile 1 at cell (1, 3)
            // and Tile5 is active again.
            run.Swipe("left", "down").Do("wait 3");
            Assert.Equal(1, At);
            Assert.True(Tile(5).IsActive());
            PlayerOn(1f, 3f);
            Assert.Equal(10, PlayerPrefs.GetInt(UserData.LevelFailedKey));
            Assert.True(Run.Shown("CrossPromoPopup"));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void Restarts_HintGlowsAtThird_StuckPopupAtFifthOffersHint()
        {
            Run run = Run.Level(6, Run.Prefs(("hintsAvailable", 1)));
            for (int i = 1; i <= 5; i++)
            {
                run.Swipe("left").Do("click RestartButton", "wait 2.5");
                // True only when i is 3: the glow shows after the third restart and is gone after
                // the fourth and fifth.
                Assert.Equal(i == 3, Run.Shown("HintGlow"));
            }
            Assert.True(Run.Shown("StuckPopup"));
            // While the stuck popup shows, a swipe does not move the player.
            run.Swipe("left");
            Assert.Equal(1, At);
            // Using the hint from the popup spends the single hint and starts the hint particles.
            run.Do("click UseHintsButton", "wait 1.5");
            Assert.False(Run.Shown("StuckPopup"));
            Assert.Equal(0, Run.User.HintsAvailable);
            Assert.Contains(Engine.Objects, o => o.name == "HintParticle(Clone)");
            run.Swipe("left");
            Assert.Equal(2, At);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void ThreeBonusHintsAtLevel3_HintSpendsOneAndShowsThePath()
        {
            // Level 2 starts with one hint. Up, left, up solves it, and 5 s later level 3 has
            // opened with the free-hints popup, which blocks swipes.
            Run run = Run.Level(2, Run.Prefs(("hintsAvailable", 1))).Swipe("up", "left", "up").Do("wait 5");
            Assert.Equal(3, Run.User.SelectedLevel);
            Assert.True(Run.Shown("FreeHintsPopup"));
            run.Swipe("right");
            Assert.Equal(1, At);
            // The free-hints button adds three hints to the one held, giving 4.
            run.Do("click FreeHintsUseButton", "wait 1");
            Assert.Equal(4, Run.User.HintsAvailable);
            Assert.True(Run.User.GotBonusHint);
            Assert.True(Run.Shown("HintBlocker") && Run.Shown("HintGlow"));

            // Showing a hint spends one (4 → 3), updates the label and disables the hint button.
            run.Do("click HintButton", "wait 1.5");
            Assert.Equal(3, Run.User.HintsAvailable);
            Assert.Equal("3", Run.Obj("HintsText").GetComponent<Text>().text);
            Assert.False(Run.Shown("HintBlocker") || Interactable("HintButton"));
            GameObject[] particles = Engine.Objects.Where(o => o.name == "HintParticle(Clone)").ToArray();
            Assert.NotEmpty(particles);
            // Each particle must lie on the segment from (0, 0, 0) to (2, 0, 0). A particle at x =
            // 2.5 would be compared with (2, 0, 0) and fail.
            Assert.All(particles.Select(p => OnBoard(p.transform.position)), p => Near(new Vector3(Mathf.Clamp(p.x, 0f, 2f), 0f, 0f), p));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void Hints_EachFilledHoleOpensOneExitBlock_HintShowsTheNextStretchAfterAHole()
        {
            Run run = Run.Christmas(5, Run.Prefs(("hintsAvailable", 2)));
            // Filling the first hole opens only FirstBlock. SecondBlock stays, the puzzle is not
            // solved, and the hint button is usable again.
            run.Do("click HintButton").Swipe("down", "down");
            Assert.False(Run.Shown("FirstBlock"));
            Assert.True(Run.Shown("SecondBlock"));
            Assert.False(Board.IsPuzzleSolved);
            Assert.True(Interactable("HintButton"));

            run.Do("click HintButton", "wait 1.5");
            Assert.Equal(0, Run.User.HintsAvailable);
            GameObject[] particles = Engine.Objects.Where(o => o.name == "HintParticle(Clone)").ToArray();
            Assert.NotEmpty(particles);
            // The hint path is an L shape. Points left of x = 0.99 must lie on z = 1 with x ≥ 0,
            // and the rest on x = 1 with z between 1 and 2. For example, (1, 0, 2.5) is compared
            // with (1, 0, 2) and fails.
            Assert.All(particles.Select(p => OnBoard(p.transform.position)), p => Near(
                p.x < 0.99f ? new Vector3(Mathf.Max(p.x, 0f), 0f, 1f) : new Vector3(1f, 0f, Mathf.Clamp(p.z, 1f, 2f)), p));

            // Filling the second hole removes SecondBlock and solves the puzzle, and the last two
            // swipes finish the level.
            run.Swipe("right", "up", "right").Do("wait 1");
            Assert.False(Run.Shown("SecondBlock"));
            Assert.True(Board.IsPuzzleSolved);
            run.Swipe("up", "right").Do("wait 3");
            Assert.Equal(6, Run.User.SelectedChristmasLevel);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void Hints_NoneLeft_PopupClosesOrOffersVideoWhichAddsHintAndAsksForReminder()
        {
            Run run = Run.Level(4);
            // With no hints held, the hint button opens the popup, and swipes do nothing while it
            // is open.
            run.Do("click HintButton");
            Assert.True(Run.Shown("HintPopup"));
            run.Swipe("up");
            Assert.Equal(1, At);
            run.Do("click HintCloseButton").Swipe("up");
            Assert.False(Run.Shown("HintPopup"));
            Assert.Equal(2, At);

            // Watching the video adds one hint and asks about reminders. Closing that popup marks
            // it shown but leaves notifications off.
            run = Run.Level(4).Do("click HintButton", "click HintWatchButton");
            Assert.Equal(1, Run.User.HintsAvailable);
            Assert.True(Run.Shown("NotifyPopup"));
            run.Do("click NotifyCloseButton");
            Assert.False(Run.Shown("NotifyPopup"));
            Assert.True(Run.User.IsNotifyPopupShown);
            Assert.False(Run.User.IsNotifyEnabled);
            run.Do("click HintButton", "wait 1.5");
            Assert.Equal(0, Run.User.HintsAvailable);
            Assert.Contains(Engine.Objects, o => o.name == "HintParticle(Clone)");
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TutorialPromptsRightThenUpLeftDownAtItsTurns_ThenMap()
        {
            Run run = Run.Level(-1);
            Text prompt = Run.Obj("TutorialPrompt").GetComponent<Text>();
            Assert.True(Run.Shown("TutorialPrompt"));
            Assert.Equal("Swipe Right", prompt.text);
            run.Swipe("right");
            Assert.False(Run.Shown("TutorialPrompt"));
            Assert.Equal(1, Board.StepNumber);
            // Pairs of swipe and expected prompt. A null prompt means the prompt is hidden. For
            // example, ("right", "Up") expects "Swipe Up" after the third right counted from the
            // first swipe.
            foreach ((string swipe, string next) in new[] { ("right", null), ("right", "Up"), ("up", null), ("up", null),
                ("up", "Left"), ("left", null), ("left", null), ("left", "Down") })
            {
                run.Swipe(swipe);
                Assert.Equal(next != null, Run.Shown("TutorialPrompt"));
                if (next != null)
                {
                    Assert.Equal("Swipe " + next, prompt.text);
                }
            }
            // The final down finishes the tutorial. After 5 s it is saved as passed and the map
            // scene is active.
            run.Swipe("down").Do("wait 5");
            Assert.Equal(1, PlayerPrefs.GetInt(UserData.IsIntroLevelPassedKey));
            Assert.Equal("MapScene", Engine.ActiveScene);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
