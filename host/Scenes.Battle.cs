/*
 * Builds the Battle scene, the floor and stage select layers, and the prefabs that are requested
 * by Resources path, all from code. Scene builders create GameObjects and hand them to components
 * as name–value pairs through New, Layer and Serialized. Prefab splits a path into its directory
 * and a trailing number, then calls the matching builder. Unit builders read their master row
 * through Mst. UnitBody is shared by scene bases and unit prefabs: it adds the components, then
 * Wire links empty component fields to the unit's own components. Battle calls PhysicsLayers
 * first, so that search and attack areas meet only the opposing team's bodies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameModels.Unit;
using Pooler;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Veldarex.Ixveto.Utility;

namespace HoloParade.Host
{
    // The parade: floor and stage select layers, the Battle scene, and the Resources prefabs loaded by path
    // (units, support cards, HP bars, fields, effects, cut-in units), each built from its master data row.
    public static partial class Scenes
    {
        // Unity's 2D layer collision matrix as the game's project settings had it: bodies 6 (blue) / 7 (red),
        // search and attack areas 8 (blue) / 9 (red); an area meets only the other team's bodies.
        static void PhysicsLayers()
        {
            // The list includes the default layer 0. The loop ignores every pair among these
            // layers except 0 with 0, so default-layer objects stop colliding with the battle
            // layers. The two calls below then re-enable 6 with 9 and 7 with 8; they must come
            // after the loop, or the loop would ignore those pairs again.
            int[] battle = { 0, 6, 7, 8, 9 };
            foreach (var a in battle)
                foreach (var b in battle)
                    if (a != 0 || b != 0) Physics2D.IgnoreLayerCollision(a, b, true);
            Physics2D.IgnoreLayerCollision(6, 9, false);
            Physics2D.IgnoreLayerCollision(7, 8, false);
        }

        // ---- Home side: floor, stage and tour select ----

        // The story variant leads to the tour variant; each shows only its own mode switch.
        static void FloorSelect(ULFloorSelect layer)
        {
            // The tour layer prefab is built here through Layer with TourSelect as its setup, and
            // is then handed to FloorList.
            FloorList(layer, Layer<ULFloorSelect>(TourSelect));
            Serialized.Get<Button>(layer, "ToStoryModeButton").gameObject.SetActive(false);
        }

        static void TourSelect(ULFloorSelect layer)
        {
            // With null, FloorList leaves ULTourSelectPrefab unset, so the tour layer does not
            // nest another tour layer.
            FloorList(layer, null);
            // The button is destroyed at once instead of at the end of the frame, and the field is
            // cleared so the layer holds no reference to a destroyed object.
            UnityEngine.Object.DestroyImmediate(layer.ToTourModeButton.gameObject);
            layer.ToTourModeButton = null;
        }

        static void FloorList(ULFloorSelect layer, GameObject tour)
        {
            var list = Serialized.Get<UiNodeList>(layer, "UiFloorListComponent");
            // Every floor node comes from one shared prefab whose button child is named
            // FloorButton.
            list.NodePrefab = Node<UiFloorNode>("FloorButton");
            Serialized.Set(layer, "ULStageSelectPrefab", Layer<ULStageSelect>(StageSelect));
            if (tour != null) Serialized.Set(layer, "ULTourSelectPrefab", tour);
        }

        static void StageSelect(ULStageSelect layer)
        {
            // The setup runs on the built node after its Button field is set, so it can reach the
            // node's own serialized text and image.
            Serialized.Get<UiNodeList>(layer, "UiFloorListComponent").NodePrefab = Node<UiStageNode>("StageButton", node =>
            {
                Serialized.Get<TextMeshProUGUI>(node, "ClearedText").text = "CLEAR";
                Serialized.Get<Image>(node, "TrophyImage").name = "TrophyMark";
            });
            Serialized.Get<TextMeshProUGUI>(layer, "PrevCleared").text = "CLEAR";
            Serialized.Get<Image>(layer, "PrevTrophyIcon").name = "PrevTrophyMark";
            Serialized.Set(layer, "ULTutorial3CondNoticePrefab", Layer<ULTutorial3CondNotice>());
        }

        // A list node prefab: the node component on the root, its button on a child of a fixed name.
        static GameObject Node<T>(string button, Action<T> setup = null) where T : Component => Engine.BuildAsset(() =>
        {
            // The root carries a RectTransform so it lays out as UI. The button from Named sits on
            // a child under the given name, and keeps its local layout because worldPositionStays
            // is false.
            var go = new GameObject(typeof(T).Name);
            go.AddComponent<RectTransform>();
            var b = Named<Button>(button);
            b.transform.SetParent(go.transform, false);
            var node = New(go.AddComponent<T>(), ("Button", b));
            // Setup runs last, after New has set the node's Button field.
            setup?.Invoke(node);
            return go;
        });

        // ---- the Battle scene ----

        const float BlueBaseY = -1.2f;
        /// <summary>
        /// These are the y values of the three spawn points, from top to bottom; the middle one
        /// equals BlueBaseY.
        /// </summary>
        static readonly float[] Lanes = { -0.8f, -1.2f, -1.6f };

        static void Battle()
        {
            // Layer collisions are set before any body or area is created.
            PhysicsLayers();
            SceneBasics(true);
            var camera = MainCamera(new Vector3(-6f, 0f, -10f));
            // The chase target starts at the camera's x, and its scale carries the same 5.4 as the
            // orthographic size.
            camera.orthographicSize = 5.4f;
            var target = new GameObject("CameraTarget");
            target.transform.position = new Vector3(-6f, 0f, 0f);
            target.transform.localScale = new Vector3(5.4f, 5.4f, 1f);
            New(camera.gameObject.AddComponent<CameraControl>(), ("chaseTarget", target));
            New<CameraParallax>("CameraParallax");
            New<UnitVoiceManager>("UnitVoiceManager");
            New<ElasticObjectPooler>("ElasticObjectPooler");
            // The damage popup prefab is a root with a TextMeshPro child, which the popup script
            // gets as textComponent; the regular pooler below receives it.
            var pop = Engine.BuildAsset(() =>
            {
                var go = new GameObject("DamagePopup");
                var text = new GameObject("DamageText").AddComponent<TextMeshProUGUI>();
                text.transform.SetParent(go.transform, false);
                New(go.AddComponent<DamagePopScript>(), ("textComponent", text));
                return go;
            });
            New<RegularObjectPooler>("RegularObjectPooler", ("DamagePopupPrefab", pop));
            New<BattleCenterCutIn>("BattleCenterCutIn");

            // One party-edit layer prefab is shared by both fail layers.
            var partyEdit = Layer<ULPartyUnitEdit>(PartyEdit);
            // The two clear layers differ only in the tour flag that StageClear receives.
            New<BattleSceneManager>("BattleSceneManager",
                ("ULStageClearPrefab", Layer<ULStageClear>(c => StageClear(c, false))), ("ULTourStageClearPrefab", Layer<ULStageClear>(c => StageClear(c, true))),
                ("ULStageFailPrefab", Layer<ULStageFail>(null, ("ULPartyEditPrefab", partyEdit))),
                ("ULTourStageFailPrefab", Layer<ULStageFail>(null, ("ULPartyEditPrefab", partyEdit))),
                ("ULPauseBattlePrefab", Layer<ULPauseBattle>(PauseBattle)), ("PauseButton", Named<Button>("PauseButton")));

            var blue = Add<BlueTeamSpawner>("BlueTeamSpawner");
            var unitButtons = new List<UnitIconButton>();
            // Eight unit slot buttons, UnitSlot1 to UnitSlot8, are created under the blue spawner,
            // each with a UnitIconButton that points back at its button.
            for (int i = 1; i <= 8; i++)
            {
                var b = Named<Button>("UnitSlot" + i);
                b.transform.SetParent(blue.transform, false);
                unitButtons.Add(New(b.gameObject.AddComponent<UnitIconButton>(), ("Button", b)));
            }
            var supButtons = new List<SupportCardButton>();
            // Two support slot buttons, SupportSlot1 and SupportSlot2, are built the same way.
            for (int i = 1; i <= 2; i++)
            {
                var b = Named<Button>("SupportSlot" + i);
                b.transform.SetParent(blue.transform, false);
                supButtons.Add(New(b.gameObject.AddComponent<SupportCardButton>(), ("Button", b)));
            }
            var auraList = Child<UiNodeList>(blue, "UiAuraVsIconList");
            auraList.NodePrefab = AuraNode();
            // The blue spawn points sit at local x −1. The base sits at BlueBaseY, and the
            // sub-flag sits at the spawner's origin.
            New(blue, ("UnitObjectPreparator", blue.GetComponent<UnitObjectPreparator>()), ("SpawnPosObjList", SpawnPoints(blue, -1f)),
                ("_unitButtons", unitButtons), ("_supButtons", supButtons), ("UiAuraVsIconList", auraList),
                ("BaseUnitCore", SceneUnit(blue, "BlueBase", new Vector3(0f, BlueBaseY, 0f))), ("SubFlagUnitCore", SceneUnit(blue, "BlueSubFlag", Vector3.zero)));
            Serialized.Get<TextMeshProUGUI>(blue, "MotivationCurrentText").name = "Voltage";
            Serialized.Get<TextMeshProUGUI>(blue, "VoltageLvText").name = "VoltageLevel";

            var red = Add<RedTeamSpawner>("RedTeamSpawner");
            var search = new GameObject("ShockWaveArea").AddComponent<EnemySearchArea>();
            search.transform.SetParent(red.transform, false);
            // Layer 9 is a red area, so after PhysicsLayers it meets only blue bodies on layer 6.
            // In red's local space the box spans x from 2 to 8 and y from −2.5 to 0.5.
            search.gameObject.layer = 9;
            Box(search, new Vector2(5f, -1f), new Vector2(6f, 3f), true);
            New(search);
            // The red spawn points mirror blue's at local x +1. Red's base goes to the field named
            // UnitCore, not BaseUnitCore.
            New(red, ("UnitObjectPreparator", red.GetComponent<UnitObjectPreparator>()), ("SpawnPosObjList", SpawnPoints(red, 1f)),
                ("UnitCore", SceneUnit(red, "RedBase", new Vector3(0f, BlueBaseY, 0f))), ("SubFlagUnitCore", SceneUnit(red, "RedSubFlag", Vector3.zero)),
                ("EnemySearchArea", search),
                ("AuraPrefabs", AuraMap(a => Engine.BuildAsset(() => new GameObject("Aura_" + a).AddComponent<ParticleSystemRenderer>().gameObject))),
                ("AuraIconPrefabs", AuraMap(a => Engine.BuildAsset(() => new GameObject("AuraIcon_" + a).AddComponent<Canvas>().gameObject))));
            Serialized.Get<TextMeshProUGUI>(red, "BattleTimerText").name = "BattleTime";

            // One icon prefab is built per InstrumentType. The None entry is dropped right after,
            // so the dictionary holds only real instruments.
            var icons = EnumMap<Enums.InstrumentType, GameObject>(t => Engine.BuildAsset(() =>
            {
                var b = Named<Button>("Symphony_" + t);
                var icon = New(b.gameObject.AddComponent<SymphonyBuffIcon>(), ("button", b));
                return icon.gameObject;
            }));
            icons.Remove(Enums.InstrumentType.None);
            var symphony = New<SymphonyManager>("SymphonyManager", ("instIconPrefabDictionary", icons));
            // A count, 8, is passed here in place of the slot list itself.
            Serialized.Set(symphony._symphonyIcons, "slotObjList", 8);

            Tutorial(("UL_UnitList", Layer<ULTalentList>(TalentList)));
        }

        // The battle tutorial (the runner's tutorial plays on it too), its talk box hidden until a tutorial starts.
        static void Tutorial(params (string, object)[] given)
        {
            // The given pairs are passed straight to New, so Battle can add the unit list layer
            // while the runner passes none.
            var tutorial = New<BattleTutorial>("BattleTutorial", given);
            var talk = TalkBox(tutorial.TalkScenarioModule);
            // The talk box container gets a RectTransform so it lays out as UI.
            talk.talkBoxContainer.AddComponent<RectTransform>();
            foreach (var hidden in new Component[] { talk, tutorial.Arrow, tutorial.TapFingerScreenBottom, tutorial.BackgroundMaskImage }) hidden.gameObject.SetActive(false);
        }

        static T Named<T>(string name) where T : Selectable
        {
            // Each selectable also gets an Image, so the button has a graphic on its own
            // GameObject.
            var s = new GameObject(name).AddComponent<T>();
            s.gameObject.AddComponent<Image>();
            return s;
        }

        /// <summary>
        /// The result maps every Aura value except None to what make returns for it.
        /// </summary>
        static Dictionary<Enums.Aura, GameObject> AuraMap(Func<Enums.Aura, GameObject> make) =>
            Enum.GetValues<Enums.Aura>().Where(a => a != Enums.Aura.None).ToDictionary(a => a, make);

        // Three spawn lanes in front of the base: the code starts its lane count at the third.
        static List<GameObject> SpawnPoints(Component spawner, float x) => Lanes.Select((y, i) =>
        {
            // The points are named SpawnPos1 to SpawnPos3, with y values from Lanes: SpawnPos1 at
            // −0.8, SpawnPos2 at −1.2 and SpawnPos3 at −1.6.
            var p = new GameObject("SpawnPos" + (i + 1));
            p.transform.SetParent(spawner.transform, false);
            p.transform.localPosition = new Vector3(x, y, 0f);
            return p;
        }).ToList();

        // A base or sub-flag: a unit that neither walks nor strikes.
        static UnitCore SceneUnit(Component spawner, string name, Vector3 position)
        {
            // The unit is 1.4 high with a reach of 1.5, has a forward-only attack area, and uses
            // UnMoveableDamageReceiver so it takes hits without being pushed.
            var core = UnitBody(name, 1.4f, 1.5f, false, typeof(UnitStateLogicBase), typeof(AttackBase), typeof(UnMoveableDamageReceiver));
            core.transform.SetParent(spawner.transform, false);
            core.transform.localPosition = position;
            // The cast holds because AttackBase is the attack type passed to UnitBody.
            var attack = (AttackBase)core.Attack;
            // Both area colliders are switched off, so a base or sub-flag never finds or hits a
            // target.
            attack.EnemySearchArea.GetComponent<BoxCollider2D>().enabled = false;
            attack.AttackArea.GetComponent<BoxCollider2D>().enabled = false;
            return core;
        }

        // ---- Resources prefabs built by path ----

        // The prefabs the game loads from Resources by path.
        public static GameObject Prefab(string path)
        {
            // A path with no slash yields no prefab.
            int slash = path.IndexOf('/');
            if (slash < 0) return null;
            // The directory keeps its trailing slash, so it can be compared with the directory
            // constants. The name is everything after the first slash.
            string dir = path.Substring(0, slash + 1), name = path.Substring(slash + 1);
            // The id is whatever follows the last underscore. For example, "Unit_1203" gives 1203.
            // A name with no underscore is parsed whole, because LastIndexOf returns −1 and +1
            // makes that 0. Text that is not a number gives 0.
            int id = int.TryParse(name.Substring(name.LastIndexOf('_') + 1), out var n) ? n : 0;
            switch (dir)
            {
                case Const.RESOURCE_UNIT_DIR: return UnitPrefab(id);
                case Const.RESOURCE_SUPPORT_CARD_DIR: return SupportCard(id);
                // A UI unit is built only when the unit master has a row for the id; the build
                // itself uses the name, not the id.
                case Const.RESOURCE_UIUNIT_DIR: return Mst<MstUnit>()?.GetEntityFromId(id) == null ? null : UIUnit(name);
                case Const.RESOURCE_HP_BAR_DIR: return HpBar(name);
                // Field and effect paths get an empty GameObject named after the path's last part.
                case Const.RESOURCE_FIELD_DIR: case Const.RESOURCE_EFFECT_DIR: return new GameObject(name);
                default: return null;
            }
        }

        /// <summary>
        /// The asset is loaded by type name from the master directory; the callers use ?. to allow
        /// for a missing asset.
        /// </summary>
        static T Mst<T>() where T : ScriptableObject => Resources.Load<T>(Const.RESOURCE_MST_DIR + typeof(T).Name);

        // Reach of a unit's search and attack areas by its formation.
        static float Reach(Enums.Formation formation) => formation == Enums.Formation.Mid ? 3f : formation == Enums.Formation.Back ? 4.5f : 1.5f;

        static GameObject UnitPrefab(int id)
        {
            var mst = Mst<MstUnit>()?.GetEntityFromId(id);
            if (mst == null) return null;
            // Buff, Debuff and Heal units get their own attack classes; every other attack type
            // uses AttackBase.
            var attack = mst.AttackType switch
            {
                Enums.AttackType.Buff => typeof(AttackBuffPower),
                Enums.AttackType.Debuff => typeof(AttackDebuffGuard),
                Enums.AttackType.Heal => typeof(AttackHeal),
                _ => typeof(AttackBase),
            };
            // Spawner and SubFlag units cannot be knocked back. Rank 3 and above gives a 1.4-high
            // body instead of 1. Buff and Heal units get an attack area centered on themselves.
            bool still = mst.UnitDivision == Enums.UnitDivision.Spawner || mst.UnitDivision == Enums.UnitDivision.SubFlag;
            var core = UnitBody("Unit_" + id, mst.Rank >= 3 ? 1.4f : 1f, Reach(mst.Formation), mst.AttackType == Enums.AttackType.Buff || mst.AttackType == Enums.AttackType.Heal,
                typeof(UnitStateLogicBase), attack, still ? typeof(UnMoveableDamageReceiver) : typeof(DamageReceiver));
            // The attack clip lasts at most 0.8, and its ShootDamage event falls halfway through.
            // An AtkDuration of 1.2 gives 0.8 with the hit at 0.4; an AtkDuration of 0.5 gives 0.5
            // with the hit at 0.25.
            float a = Math.Min(0.8f, mst.AtkDuration);
            Animations(core.SkeletonAnimation, ("Standby", 1f), ("Walk", 0.8f), ("Knockback", 0.5f)).Define("Attack", a, ("ShootDamage", a / 2f));
            return core.gameObject;
        }

        // A unit: every component on the root (the body collider must share the GameObject with UnitCore),
        // a search area and an attack area reaching forward (local −x; red units are mirrored by their scale).
        static UnitCore UnitBody(string name, float height, float reach, bool aroundSelf, Type logic, Type attack, Type receiver)
        {
            var go = new GameObject(name);
            var core = go.AddComponent<UnitCore>();
            go.AddComponent<SkeletonAnimation>();
            go.AddComponent<MeshRenderer>();
            // The Rigidbody2D lets the body and its child trigger areas report contacts.
            go.AddComponent<Rigidbody2D>();
            // The offset is half the height, so the body spans from the root's y up to the height.
            // With a height of 1.4 it spans y from 0 to 1.4.
            Box(go.GetComponent<UnitCore>(), new Vector2(0f, height / 2f), new Vector2(0.6f, height), false);
            // The state machine, logic, attack, receiver and support components are all added
            // before any wiring, so Wire can find every one of them on the root.
            foreach (var t in new[] { typeof(UnitStateMachine), logic, attack, receiver, typeof(ParameterManager), typeof(KnockOut), typeof(UnitVoices),
                         typeof(MiniHealthBarPresenter), typeof(BuffManager) })
                go.AddComponent(t);
            var search = new GameObject("EnemySearchArea").AddComponent<EnemySearchArea>();
            var hit = new GameObject("AttackArea").AddComponent<AttackArea>();
            search.transform.SetParent(go.transform, false);
            hit.transform.SetParent(go.transform, false);
            // The search box runs from x = −reach to 0. With a reach of 3, the offset is −1.5 and
            // the size is 3, so it spans x from −3 to 0 and y from −0.5 to 1.5.
            Box(search, new Vector2(-reach / 2f, 0.5f), new Vector2(reach, 2f), true);
            // A centered attack box spans x from −reach to +reach. The forward one reaches 0.2
            // past the search area: with a reach of 3 it spans x from −3.2 to 0.
            if (aroundSelf) Box(hit, new Vector2(0f, 0.5f), new Vector2(2f * reach, 2f), true);
            else Box(hit, new Vector2(-(reach + 0.2f) / 2f, 0.5f), new Vector2(reach + 0.2f, 2f), true);
            // The list is copied to an array before wiring. Each component, including the two
            // child areas, is wired against the root. Only MonoBehaviours are then passed to Fill,
            // so colliders, the rigidbody and renderers are skipped.
            foreach (var c in go.GetComponents<Component>().Concat(new Component[] { search, hit }).ToArray())
            {
                Wire(c, go);
                if (c is MonoBehaviour) Serialized.Fill(c);
            }
            return core;
        }

        static void Box(Component c, Vector2 offset, Vector2 size, bool trigger)
        {
            // Offset and size give the box's span around its object. An offset of (5, −1) with a
            // size of (6, 3) covers x from 2 to 8 and y from −2.5 to 0.5.
            var box = c.GetComponent<BoxCollider2D>() ?? c.gameObject.AddComponent<BoxCollider2D>();
            box.offset = offset;
            box.size = size;
            box.isTrigger = trigger;
        }

        // Points each empty component field at the unit's own component of that type (its root first, then its children).
        static void Wire(Component c, GameObject root)
        {
            // The walk goes up the class chain and stops before MonoBehaviour. DeclaredOnly makes
            // each level give only its own fields, private ones included, so inherited fields are
            // read once, at the level that declares them.
            for (var t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (typeof(Component).IsAssignableFrom(f.FieldType) && f.GetValue(c) == null && !f.IsInitOnly)
                    {
                        // The root is searched first, then its children, inactive ones included.
                        var own = root.GetComponent(f.FieldType) ?? root.GetComponentInChildren(f.FieldType, true);
                        // A field is never pointed at the component itself; when no match exists
                        // it stays null.
                        if (own != null && own != c) f.SetValue(c, own);
                    }
        }

        // Support cards: which card class and effect a card uses is not in its master row.
        static GameObject SupportCard(int id)
        {
            var mst = Mst<MstSupportCard>()?.GetEntityFromId(id);
            if (mst == null) return null;
            // Ids 7001, 7003 and 7005 spawn at the front enemy position, and 7004 at the front
            // blue position. Any other id falls back to the enemy-position card with the
            // Hatotaurus effect.
            var (card, effect) = id switch
            {
                7001 => (typeof(SupportCard_SpawnToFrontEnemyPos), typeof(SupportEffect_GorillaFist)),
                7003 => (typeof(SupportCard_SpawnToFrontEnemyPos), typeof(SupportEffect_Kabe)),
                7004 => (typeof(SupportCard_SpawnToFrontBluePos), typeof(SupportEffect_PowUp)),
                7005 => (typeof(SupportCard_SpawnToFrontEnemyPos), typeof(SupportEffect_SingleTarget)),
                _ => (typeof(SupportCard_SpawnToFrontEnemyPos), typeof(SupportEffect_Hatotaurus)),
            };
            var fx = Engine.BuildAsset(() =>
            {
                var go = new GameObject(effect.Name);
                var skeleton = go.AddComponent<SkeletonAnimation>();
                go.AddComponent<MeshRenderer>();
                // The effect's trigger box is 2 wide and 3 high, and centered 1 below the root, so
                // it spans y from −2.5 to 0.5.
                var box = go.AddComponent<BoxCollider2D>();
                box.offset = new Vector2(0f, -1f);
                box.size = new Vector2(2f, 3f);
                box.isTrigger = true;
                var c = (Component)go.AddComponent(effect);
                // Each of these two fields is set only when the effect class has a field by that
                // name; the lookup covers its public fields and its own private ones.
                foreach (var (field, value) in new (string, object)[] { ("_skeletonAnimation", skeleton), ("_collider2D", box) })
                    if (c.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public) != null) Serialized.Set(c, field, value);
                Serialized.Fill(c);
                Serialized.Fill(skeleton);
                // The effect's main clip, "animation", lasts 1.2 and fires Hit halfway through, at
                // 0.6.
                Animations(skeleton, ("KnockDown", 0.5f)).Define("animation", 1.2f, ("Hit", 0.6f));
                return go;
            });
            var root = new GameObject("SupportCard_" + id);
            // The card component sits on a root named SupportCard_ plus the id, and its
            // SupEffectPrefab points at the effect prefab built above.
            Serialized.Fill((Component)root.AddComponent(card), ("SupEffectPrefab", fx));
            return root;
        }

        static GameObject HpBar(string name)
        {
            var go = new GameObject(name);
            go.AddComponent<RectTransform>();
            // The prefab carries a UI transform, the bar and its text component.
            go.AddComponent<ProgressBarPro>();
            New(go.AddComponent<MiniHealthBarText>());
            return go;
        }

        static GameObject UIUnit(string name)
        {
            var go = new GameObject(name);
            go.AddComponent<RectTransform>();
            var skeleton = go.AddComponent<SkeletonGraphic>();
            // The SkeletonGraphic gets a blank data asset under the prefab's name, which is given
            // three animations: Standby 1, Attack 0.8 and Knockback 0.5.
            skeleton.skeletonDataAsset = Blank<SkeletonDataAsset>(name);
            skeleton.skeletonDataAsset.Define("Standby", 1f).Define("Attack", 0.8f).Define("Knockback", 0.5f);
            return go;
        }

        // ---- layers opened in battle ----

        static void StageClear(ULStageClear layer, bool tour)
        {
            // The normal and tour floor-clear fields share one prefab.
            var floorClear = Layer<ULFloorClear>();
            Serialized.Set(layer, "ULFloorClearPrefab", floorClear);
            Serialized.Set(layer, "ULTourFloorClearPrefab", floorClear);
            Serialized.Set(layer, "ULUnitUnlockedPrefab", Layer<ULUnitUnlocked>(u =>
                Serialized.Get<UiNodeList>(u, "UiUnitListComponent").NodePrefab = UnitNode()));
            Serialized.Set(layer, "UiTicketGetBoxPrefab", ListNode<UiTicketGetBox>());
            // The three ticket box anchors get RectTransforms so they can place UI.
            foreach (var pos in new[] { "TicketGetBoxPosSingle", "TicketGetBoxPosMulti1", "TicketGetBoxPosMulti2" })
                Serialized.Get<GameObject>(layer, pos).AddComponent<RectTransform>();
            Serialized.Get<Button>(layer, "EndrollButton").gameObject.SetActive(false);
            // The end-roll button is always hidden; the next button stays only on the tour
            // variant.
            if (!tour) Serialized.Get<Button>(layer, "NextButton").gameObject.SetActive(false);
        }

        static void PauseBattle(ULPauseBattle layer)
        {
            // Both confirm dialogs are built as layers and opened from the pause layer.
            Serialized.Set(layer, "RetryConfirmPrefab", Layer<ULRetryConfirm>());
            Serialized.Set(layer, "RetireConfirmPrefab", Layer<ULRetireConfirm>());
            VolumeSliders(layer, 0f);
        }
    }
}
