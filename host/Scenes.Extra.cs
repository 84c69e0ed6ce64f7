/*
 * Builds the mini-game list and promotion room layers, the runner scene, and the scenes for the
 * two special stages, using the same helpers as the battle builders. The promotion room sizes its
 * desk lists from the room master data, on both the layer and its score calculator. The runner
 * scene first sets its one layer exception, then fills both course pieces of the field loop with
 * obstacles and coins. It places the runner character on its running layer and gives the manager
 * its lanes, lives, result and pause layers. Both special-stage scenes share SpecialScene for
 * their camera, effect pool, fireworks and firework positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pooler;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Veldarex.Ixveto.Utility;

namespace HoloParade.Host
{
    // The mini-game list and the "Run Mikochi" runner, the promotion room, and the special stages' scenes
    // (the ending staff roll and the developer message).
    public static partial class Scenes
    {
        // ---- the mini-game list (Home) ----

        static void MiniGames(ULMiniGameList layer)
        {
            // The node's button is renamed and gets a title label. The layer's Start text is
            // passed to Parent together with its button.
            var node = Serialized.Get<UiMiniGameNode>(layer, "RunMikotiNode");
            node.Button.name = "RunMikochiButton";
            Label(node, "RunMikochiTitle", "Run Mikochi!");
            Serialized.Get<TextMeshProUGUI>(layer, "NextButtonText").text = "Start";
            Parent(Serialized.Get<Button>(layer, "NextButtonBtn"), Serialized.Get<TextMeshProUGUI>(layer, "NextButtonText"));
        }

        static TextMeshProUGUI Label(Component parent, string name, string text)
        {
            // The label joins the parent with worldPositionStays false, so its local layout is
            // kept.
            var label = new GameObject(name).AddComponent<TextMeshProUGUI>();
            label.text = text;
            label.transform.SetParent(parent.transform, false);
            return label;
        }

        // ---- the promotion room (Home) ----

        // Desks: as many as the largest room has; a desk's marks say when its unit is tired or fired up.
        static void Promotion(ULPromotion layer)
        {
            // The desk count is the largest DeskNum over all room levels; for example, rooms with
            // 2, 4 and 6 desks give 6. Max throws if the master has no entries.
            int desks = Resources.Load<MstPromRoomLevel>(Const.RESOURCE_MST_DIR + nameof(MstPromRoomLevel)).Entities.Max(r => r.DeskNum);
            var images = new Dictionary<int, Sprite>();
            // One blank sprite is made per process key, keyed by the same id.
            foreach (var id in Const.PR_PROCESS_LOCALIZE_KEYS.Keys) images[id] = Blank<Sprite>("ProcessIcon_" + id);
            Serialized.Set(layer, "PromProcessImages", images);
            // The desk count is passed in place of the list, and Desks then names the entries that
            // Get returns.
            Serialized.Set(layer, "UiPromUnitList", desks);
            Desks(Serialized.Get<List<UiPromUnit>>(layer, "UiPromUnitList"));
            Serialized.Get<UiNodeList>(layer, "UiHolotterListComponent").NodePrefab = ListNode<UiPromHolotterNode>();
            Serialized.Get<UiNodeList>(layer, "UiStrategyListComponent").NodePrefab = ListNode<UiPromStrategyNode>(n => Choice(n, "StrategyButton"));
            Serialized.Get<UiNodeList>(layer, "UiProcessListComponent").NodePrefab = ListNode<UiPromProcessNode>(n =>
            {
                Choice(n, "ProcessButton");
                Serialized.Get<TextMeshProUGUI>(n, "StrategyText").name = "ProcessText";
            });
            Parent(Serialized.Get<GameObject>(layer, "GradeUpBox"), Serialized.Get<GameObject>(layer, "CondMaskBox"), Serialized.Get<TextMeshProUGUI>(layer, "UpgradeCoinCostText"),
                Serialized.Get<Button>(layer, "GradeUpButtonButton"));
            Parent(Serialized.Get<GameObject>(layer, "CondMaskBox"), Serialized.Get<TextMeshProUGUI>(layer, "CondStageNameText"));
            Parent(Serialized.Get<Button>(layer, "GradeUpButtonButton"), Serialized.Get<TextMeshProUGUI>(layer, "GradeUpButtonButtonText"));
            Parent(Serialized.Get<Button>(layer, "StartPromButton"), Serialized.Get<TextMeshProUGUI>(layer, "StartPromButtonText"));
            // The button texts are set after they are passed to Parent with their buttons.
            Serialized.Get<TextMeshProUGUI>(layer, "GradeUpButtonButtonText").text = "Upgrade";
            Serialized.Get<TextMeshProUGUI>(layer, "StartPromButtonText").text = "Start";

            var calc = Serialized.Get<PromScoreCalc>(layer, "PromScoreCalc");
            // The score calculator gets the same number of desks as the layer, and its desk
            // entries are set up the same way.
            Serialized.Set(calc, "UiPromUnitList", desks);
            Desks(Serialized.Get<List<UiPromUnit>>(calc, "UiPromUnitList"));
            Serialized.Get<UiNodeList>(calc, "UiHolotterListComponent").NodePrefab = ListNode<UiPromHolotterNode>();
            var talk = TalkBox(Serialized.Get<TalkScenarioModule>(calc, "TalkScenarioModule"));
            // The calculator's talk box keeps its text but hides its screen and skip buttons.
            foreach (var unused in new Component[] { talk.screenButton, talk.skipButton }) unused.gameObject.SetActive(false);

            var monitor = Serialized.Get<PromMyTweetMonitor>(layer, "PromMyTweetMonitor");
            Serialized.Get<UiNodeList>(monitor, "UiHolotterListComponent").NodePrefab = ListNode<UiPromMyHolotterNode>();
            // The serif box starts hidden.
            Serialized.Get<GameObject>(monitor, "SerifBox").SetActive(false);
            Parent(Serialized.Get<GameObject>(monitor, "SerifBox"), Serialized.Get<TextMeshProUGUI>(monitor, "SerifText"));
            Serialized.Get<Button>(monitor, "SkipRequestButton").name = "SkipButton";

            Serialized.Set(layer, "UL_PromUnitSelectPrefab", Layer<ULPromUnitList>(list =>
                Serialized.Get<UiNodeList>(list, "UiUnitListComponent").NodePrefab = ListNode<UiPromUnitNode>(n =>
                {
                    // Each unit node in the select list gets the same fired-up and tired labels as
                    // a desk.
                    n.SelectUnitButton.name = "SelectUnitButton";
                    Marks(n, "FireObj", "TiredObj");
                })));
            Serialized.Set(layer, "ULPromResultPrefab", Layer<ULPromResult>());
        }

        static void Desks(List<UiPromUnit> desks)
        {
            for (int i = 0; i < desks.Count; i++)
            {
                // Desks are numbered from 1, so the list gives Desk1 to DeskN.
                desks[i].name = "Desk" + (i + 1);
                desks[i].ScoreText.name = "DeskScore";
                Marks(desks[i], "FireObj", "TiredObj");
            }
        }

        // The fired-up and tired marks, each with its word.
        static void Marks(Component node, string fire, string tired)
        {
            // Each word becomes a child label of the given object.
            Label(Serialized.Get<GameObject>(node, fire).transform, "FiredUpMark", "Fired up!");
            Label(Serialized.Get<GameObject>(node, tired).transform, "TiredMark", "Tired");
        }

        // A strategy or process choice: its button is named for the list, its background shows when it is chosen.
        static void Choice(Component node, string button)
        {
            Serialized.Get<Button>(node, "Button").name = button;
            // An unchosen entry has a half-transparent white background; a chosen one has an
            // opaque orange-yellow background.
            Serialized.Set(node, "ColorDefault", new Color(1f, 1f, 1f, 0.5f));
            Serialized.Set(node, "ColorSelected", new Color(1f, 0.8f, 0.2f, 1f));
        }

        // ---- the IsogeMikochi scene: the runner ----

        // Layers: Miko runs on 12 and jumps on 13; obstacles lie on 14, which the jump passes over; coins stay on the default layer.
        const int ObstacleLayer = 14, JumpLayer = 13;
        // The course: two identical pieces of RunPiece units (the loop moves them on as the camera runs to −x), three lanes.
        const float RunPiece = 60f, LaneGap = 1.5f, MikoX = 4f;

        static void IsogeMikochi()
        {
            // Only the pair of layers 13 and 14 is changed here; every other layer pair keeps its
            // setting.
            Physics2D.IgnoreLayerCollision(ObstacleLayer, JumpLayer, true);
            SceneBasics(true);
            // The mixer is read after SceneBasics and handed to the pause layer below.
            var mixer = InScene<MixerManager>().Mixer;
            MainCamera(new Vector3(0f, 0f, -10f));
            New<ElasticObjectPooler>("ElasticObjectPooler");
            Serialized.Get<TextMeshProUGUI>(New<BattleCenterCutIn>("BattleCenterCutIn"), "Text").name = "CutInText";
            // The runner's tutorial is given no extra fields.
            Tutorial();

            var field = New<RunMikoFieldLoop>("Field");
            // Piece B's local x is set to −60, one piece length toward −x; piece A keeps its own
            // position.
            field.FieldObjB.localPosition = new Vector3(-RunPiece, 0f, 0f);
            CoursePiece(field.FieldObjA);
            CoursePiece(field.FieldObjB);

            var miko = new GameObject("Miko");
            miko.layer = 12;
            miko.transform.position = new Vector3(MikoX, 0f, 0f);
            // The body is a 0.8 × 1 trigger box. The Rigidbody2D added next lets its trigger
            // contacts register.
            var body = miko.AddComponent<BoxCollider2D>();
            body.size = new Vector2(0.8f, 1f);
            body.isTrigger = true;
            miko.AddComponent<Rigidbody2D>();
            // A footstep effect disables itself 0.5 after it appears.
            var footstep = Engine.BuildAsset(() => New<SelfDisableByTimer>("FootStepEffect", ("selfdisable_in", 0.5f)).gameObject);
            var mikoc = New(miko.AddComponent<Miko>(), ("mikoCollider", body), ("FootStepEffectPrefab", footstep));
            mikoc.skeletonAnimation.name = "MikoAnimation";
            // The run loop lasts 0.64, with footsteps at a quarter (0.16) and three quarters
            // (0.48) of the loop.
            Animations(mikoc.skeletonAnimation, ("MikoJump", 0.8f), ("MikoKnockback", 0.5f), ("MikoStandby", 1f))
                .Define("MikoRun", 0.64f, ("FootStep1", 0.16f), ("FootStep2", 0.48f));

            var comment = Engine.BuildAsset(() =>
            {
                var c = New<RunMikoComment35P>("Comment35P");
                // The comment prefab disables itself after 2. It carries six pairs of 2-long
                // clips, Anim_1/AnimStop_1 to Anim_6/AnimStop_6.
                c.gameObject.AddComponent<SelfDisableByTimer>().selfdisable_in = 2f;
                for (int i = 1; i <= 6; i++) Animations(c.SkeletonAnimation, ("Anim_" + i, 2f), ("AnimStop_" + i, 2f));
                return c.gameObject;
            });
            var mado = New<Mado35P>("Mado35P");
            Animations(mado.skeletonAnimation, ("Appear", 1f), ("Standby", 2f));

            // A count of 5 is passed for LifeObjs, and the loop below names the entries Life1 to
            // Life5 and gives each an Image.
            var manager = New<RunMikotiManager>("RunMikotiManager", ("Miko", mikoc), ("Field", field.transform), ("LifeObjs", 5),
                ("ULStageClearPrefab", Layer<ULMikoRunClear>(RunnerClear)), ("ULPauseBattlePrefab", Layer<ULPauseMikoRun>(p => RunnerPause(p, mixer))),
                ("Comment35PPrefab", comment), ("Mado35PObj", mado.gameObject));
            manager.ScoreText.name = "RunScore";
            manager.CoinText.name = "RunCoins";
            // All three lanes sit at the runner character's x, 4, and are spaced LaneGap apart: y
            // 1.5, 0 and −1.5.
            manager.LaneTopPos.position = new Vector3(MikoX, LaneGap, 0f);
            manager.LaneMidPos.position = new Vector3(MikoX, 0f, 0f);
            manager.LaneBotPos.position = new Vector3(MikoX, -LaneGap, 0f);
            for (int i = 0; i < manager.LifeObjs.Count; i++)
            {
                manager.LifeObjs[i].name = "Life" + (i + 1);
                manager.LifeObjs[i].AddComponent<Image>();
            }
        }

        // One piece of the course, in its local x ∈ [−55, −5] (what lies near its ends would be moved away under Miko's feet):
        // a mid-lane obstacle with coins above it, a bottom and a top obstacle with coins in the middle, a mid-lane obstacle with coins below it.
        static void CoursePiece(Transform piece)
        {
            // The obstacles lie at x −15 in the middle lane, −25 at the bottom (y −1.5), −35 at
            // the top (y 1.5) and −45 in the middle, each a 0.8 square.
            foreach (var (x, lane) in new[] { (-15f, 0), (-25f, -1), (-35f, 1), (-45f, 0) })
            {
                var obstacle = new GameObject("Obstacle");
                obstacle.layer = ObstacleLayer;
                obstacle.AddComponent<RunMikoObstacle>();
                Place(obstacle, piece, x, lane, 0.8f);
            }
            foreach (var (from, lane) in new[] { (-13f, 1), (-24f, 0), (-43f, -1) })
                for (int i = 0; i < (lane == 0 ? 4 : 5); i++)
                {
                    // Unity throws if the tag is not defined in the project's tag list.
                    var coin = new GameObject("Coin") { tag = "RunMikoCoin" };
                    coin.AddComponent<RunMikoCoin>();
                    Place(coin, piece, from - i, lane, 0.6f);
                }
        }

        static void Place(GameObject thing, Transform piece, float x, int lane, float size)
        {
            thing.transform.SetParent(piece, false);
            // The lane number times LaneGap gives the y: −1 gives −1.5, 0 gives 0, and 1 gives
            // 1.5.
            thing.transform.localPosition = new Vector3(x, lane * LaneGap, 0f);
            var box = thing.AddComponent<BoxCollider2D>();
            box.size = new Vector2(size, size);
            box.isTrigger = true;
        }

        // The runner's result: the score, the high score, the coins and one node per score bonus.
        static void RunnerClear(ULMikoRunClear layer)
        {
            Serialized.Get<UiNodeList>(layer, "NodeList").NodePrefab = ListNode<UiMikoRunHighScoreBnsNode>(node =>
            {
                // Each bonus node renames its score and ticket texts, and labels its GET and
                // received markers.
                Serialized.Get<TextMeshProUGUI>(node, "ScoreText").name = "BonusScore";
                Serialized.Get<TextMeshProUGUI>(node, "TicketNumText").name = "BonusTickets";
                Label(Serialized.Get<GameObject>(node, "GetTextObj").transform, "GotNowText", "GET!");
                Label(Serialized.Get<GameObject>(node, "ReceivedMaskObj").transform, "ReceivedText", "Received");
            });
        }

        static void RunnerPause(ULPauseMikoRun layer, UnityEngine.Audio.AudioMixer mixer)
        {
            Serialized.Set(layer, "RetireConfirmPrefab", Layer<ULMikoRunRetireConfirm>());
            // The mixer from the scene's MixerManager is set directly on the pause layer.
            Serialized.Set(layer, "_mixer", mixer);
            VolumeSliders(layer, 0f);
        }

        // ---- special stages: the developer message (FromVeldarex) and the ending (Staffroll) ----

        static readonly string[] DevMessagePages =
        {
            "Thank you for playing HoloParade all the way to the ending!",
            "The parade goes on: the tour and the last floor are still waiting for you.",
            "We hope to see you again at the next parade. - Veldarex",
        };

        static void FromVeldarex()
        {
            SceneBasics(false);
            SpecialScene(out var fireworks, out var positions);
            // One message page is created per entry of DevMessagePages, which gives three.
            var manager = New<FromVeldarexManager>("FromVeldarexManager", ("MessageTextList", DevMessagePages.Length),
                ("HanabiPrefabList", fireworks), ("HanabiPosList", positions));
            var box = Serialized.Get<GameObject>(manager, "MessageBox");
            var pages = Serialized.Get<List<GameObject>>(manager, "MessageTextList");
            for (int i = 0; i < pages.Count; i++)
            {
                pages[i].name = "MessagePage" + (i + 1);
                // Each page goes under the message box and gets its text from the entry at the
                // same index.
                pages[i].transform.SetParent(box.transform, false);
                pages[i].AddComponent<TextMeshProUGUI>().text = DevMessagePages[i];
            }
            var twitter = Named<Button>("TwitterButton");
            // The button's onClick gets a persistent listener for the manager's
            // OpenVeldarexTwitter method.
            PersistentListeners.Add(twitter.onClick, manager, "OpenVeldarexTwitter");
        }

        static void Staffroll()
        {
            SceneBasics(true);
            SpecialScene(out var fireworks, out var positions);
            // Nineteen initial spawn positions are requested.
            var ending = New<EndingManager>("EndingManager", ("InitialSpawnPosList", 19), ("HanabiPrefabList", fireworks), ("HanabiPosList", positions),
                ("ULConfigPrefab", Layer<ULConfig>(Config)));
            var spawns = Serialized.Get<List<GameObject>>(ending, "InitialSpawnPosList");
            // The spawn points step 0.65 to the right from x −6, and their y cycles through −2,
            // −2.3 and −2.6. For example, point 0 is at (−6, −2), point 1 at (−5.35, −2.3), and
            // point 18 at (5.7, −2).
            for (int i = 0; i < spawns.Count; i++) spawns[i].transform.position = new Vector3(-6f + 0.65f * i, -2f - 0.3f * (i % 3), 0f);
            // The three camera stops share x 0 and z −10 and rise to y 3 and then y 4. Each stop
            // gets a scale of 5.
            foreach (var (pos, at) in new[] { ("CameraPosDefault", new Vector3(0f, 0f, -10f)), ("CameraPosSecond", new Vector3(0f, 3f, -10f)), ("CameraPosLast", new Vector3(0f, 4f, -10f)) })
            {
                var t = Serialized.Get<GameObject>(ending, pos).transform;
                t.position = at;
                t.localScale = new Vector3(5f, 5f, 1f);
            }
            foreach (var (text, credit) in new[] { ("ProdStaffText1", "Production: Veldarex"), ("ProdStaffText2", "Development: Veldarex"),
                         ("ProdStaffText3", "Music: HoloParade Sound Team"), ("SpecialThanksText1", "Special thanks: all the players"),
                         ("SpecialThanksText2", "...and you!") })
            {
                var o = Serialized.Get<GameObject>(ending, text);
                o.AddComponent<TextMeshProUGUI>().text = credit;
                // Texts whose names start with "Prod" go to the production box; the rest go to the
                // special-thanks box.
                Parent(Serialized.Get<GameObject>(ending, text.StartsWith("Prod") ? "ProdStaffBox" : "SpecialThanksBox"), o);
            }
            Serialized.Get<GameObject>(ending, "MaterialProviderBox").AddComponent<TextMeshProUGUI>().text = "Materials: the providers of fonts, sounds and effects";
            Serialized.Get<TextMeshProUGUI>(ending, "ThankYouText").text = "Thank you for playing!";
        }

        // What both special stages' scenes hold: a camera, the effect pool, fireworks (that go out by themselves) and where they rise.
        static void SpecialScene(out List<GameObject> fireworks, out List<GameObject> positions)
        {
            MainCamera(new Vector3(0f, 0f, -10f));
            New<ElasticObjectPooler>("ElasticObjectPooler");
            // Two firework prefabs are made, and each disables itself 1.5 after it appears.
            fireworks = new[] { "Hanabi1", "Hanabi2" }.Select(name => Engine.BuildAsset(() => New<SelfDisableByTimer>(name, ("selfdisable_in", 1.5f)).gameObject)).ToList();
            positions = Enumerable.Range(0, 3).Select(i =>
            {
                var p = new GameObject("HanabiPos" + (i + 1));
                // The firework positions are spread along y 3 at x −4, 0 and 4.
                p.transform.position = new Vector3(-4f + 4f * i, 3f, 0f);
                return p;
            }).ToList();
        }
    }
}
