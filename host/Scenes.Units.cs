using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace HoloParade.Host
{
    // Units and scouts: party edit, party summary, talent list, level up, ability gain, level reset, the scout layers
    // and Home's gacha movie. List nodes are prefabs whose root carries the node class; slot buttons get names by slot.
    public static partial class Scenes
    {
        // ---- party edit (Home's party button, the home tutorial and the battle's failure screen) ----

        internal static void PartyEdit(ULPartyUnitEdit layer)
        {
            Serialized.Set(layer, "_unitButtons", 8);
            Serialized.Set(layer, "_changeUnitOrderButtons", 8);
            var slots = Serialized.Get<List<UiUnitNode>>(layer, "_unitButtons");
            for (int i = 0; i < slots.Count; i++) slots[i].SelectUnitButton.name = "PartySlot" + (i + 1);
            SupportSlots(layer);
            Lists(layer, ("UiUnitListComponent", UnitNode()), ("UiSupportCardListComponent", SupportNode()), ("UiAuraVsIconList", AuraNode()));
            Serialized.Set(layer, "ULPartySummaryPrefab", Layer<ULPartySummary>(PartySummary));
            Serialized.Set(layer, "ULUnitLevelUpPrefab", LevelUpLayer());
            Serialized.Set(layer, "instIconPrefabDictionary", Enum.GetValues<Enums.InstrumentType>().Where(t => t != Enums.InstrumentType.None)
                .ToDictionary(t => t, t => Engine.BuildAsset(() => New<SymphonyBuffIcon>("SymphonyIcon_" + t).gameObject)));
            var symphony = Serialized.Get<SymphonyIcons>(layer, "_symphonyIcons");
            Serialized.Set(symphony, "slotObjList", 8);
            Into(symphony, "descriptionBox", "descriptionButton", "descriptionTitleText", "descriptionBodyText");
            Into(layer, "UnitPrevBox", "UnitPrevUnitContainer", "UniPrevRankText", "UnitPrevName", "UnitPrevLevel", "UnitPrevScore", "LimitBreakBox",
                "UnitPrevCost", "UnitPrevCT", "UnitPrevHP", "UnitPrevATK", "UnitPrevDPS", "UnitPrevDesc", "UnitPrevGuardIcon", "UnitPrevGuardText",
                "UnitPrevPenetrationIcon", "UnitPrevPenetrationText", "UiAuraVsIconList", "UnitPrevInstrumentIcon", "UnitLevelUpBtn");
            Into(layer, "LimitBreakBox", "LimitBreakText");
            Into(layer, "SuppCardPrevBox", "SuppPrevImage", "SuppPrevName", "SuppPrevCT", "SuppPrevDesc");
        }

        static void PartySummary(ULPartySummary layer)
        {
            SupportSlots(layer);
            Lists(layer, ("UiPartyUnitListComponent", ListNode<UiPartySummaryUnitNode>(n => Lists(n, ("UiAuraVsIconList", AuraNode())))),
                ("UiAuraVsIconList", AuraNode()));
        }

        // Two support slots named by their place (the code shows them as keys "5" and "4").
        static void SupportSlots(Component layer)
        {
            Serialized.Set(layer, "_supButtons", 2);
            var slots = Serialized.Get<List<UiPtEditSupportNode>>(layer, "_supButtons");
            for (int i = 0; i < slots.Count; i++) slots[i].SelectSupportButton.name = "SupportSlot" + (i + 1);
        }

        // ---- talent list, level up, ability gain, level reset ----

        static void TalentList(ULTalentList layer)
        {
            Lists(layer, ("UiUnitListComponent", UnitNode()), ("UiSupportCardListComponent", SupportNode()), ("UiAuraVsIconList", AuraNode()));
            Serialized.Set(layer, "ULUnitLevelUpPrefab", LevelUpLayer());
            // The level-up button lies in the preview box, so it is out of reach whenever no unit is previewed.
            Into(layer, "UnitPrevBox", "UnitPrevUnitContainer", "UniPrevRankText", "UnitPrevName", "UnitPrevLevel", "UnitPrevScore", "LimitBreakBox",
                "UnitPrevCost", "UnitPrevCT", "UnitPrevHP", "UnitPrevATK", "UnitPrevATKType", "UnitPrevDPS", "UnitPrevDesc", "UnitPrevAura", "UnitPrevAbility",
                "UnitPrevGuardIcon", "UnitPrevGuardText", "UnitPrevPenetrationIcon", "UnitPrevPenetrationText", "UiAuraVsIconList", "UnitPrevInstrumentIcon",
                "UnitLevelUpBtn", "UnitAbilityBtn");
            Into(layer, "LimitBreakBox", "LimitBreakText");
            Into(layer, "SuppCardPrevBox", "SuppPrevImage", "SuppPrevName", "SuppPrevCT", "SuppPrevDesc");
        }

        static GameObject LevelUpLayer() => Layer<ULUnitLevelUp>(layer =>
        {
            Lists(layer, ("UiAuraVsIconList", AuraNode()), ("uiAbilityNodeList", ListNode<UiGainAbilityNode>()));
            Serialized.Set(layer, "ULLevelResetConfirmPrefab", Layer<ULLevelResetConfirm>());
            Serialized.Set(layer, "ULGainAbilityPrefab", Layer<ULGainAbility>(GainAbility));
            Into(layer, "LimitBreakBox", "LimitBreakText");
        });

        static void GainAbility(ULGainAbility layer)
        {
            Lists(layer, ("uiNodeList", ListNode<UiGainAbilityNode>(n => n.SelectAbilityButton.name = "AbilitySlotButton")));
            var alert = Serialized.Get<GameObject>(layer, "duplicateTypeAlertLabel");
            alert.AddComponent<Image>();
            alert.SetActive(false);
        }

        // ---- scout ----

        static void ScoutGacha(ULScoutGacha layer)
        {
            Lists(layer, ("UiGachaListComponent", ListNode<UiGachaListNode>(n => n.Button.name = "GachaListButton")));
            Serialized.Set(layer, "ULScoutGachaConfirmPrefab", Layer<ULScoutGachaConfirm>(c => Serialized.Get<GameObject>(c, "Mask").SetActive(false)));
            Serialized.Set(layer, "ULSelectScoutPrefab", Layer<ULSelectScout>(SelectScout));
        }

        static void ScoutResult(ULScoutResult layer)
        {
            Lists(layer, ("_uiNodeListComponent", ListNode<UiScoutResultUnitNode>(DrawnUnit)));
            Serialized.Get<GameObject>(layer, "NoelMilkBox").AddComponent<Image>();
        }

        // A drawn unit: its aura icons, its "new" mark and its limit-break box.
        static void DrawnUnit(Component unit)
        {
            Lists(unit, ("UiAuraVsIconList", AuraNode()));
            Serialized.Get<GameObject>(unit, "NewTextObj").AddComponent<Image>();
            Into(unit, "LimitBreakBox", "LimitBreakText");
        }

        static void SelectScout(ULSelectScout layer)
        {
            Lists(layer, ("UiUnitListComponent", UnitNode()), ("UiAuraVsIconList", AuraNode()));
            Serialized.Set(layer, "ULScoutSelectConfirmPrefab", Layer<ULSelectScoutConfirm>(c =>
            {
                Serialized.Get<GameObject>(c, "Mask").SetActive(false);
                Serialized.Set(c, "UL_GachaResultPrefab", Layer<ULSelectScoutResult>(DrawnUnit));
            }));
            Into(layer, "UnitPrevBox", "UnitPrevUnitContainer", "UniPrevRankText", "UnitPrevName", "UnitPrevLevel", "UnitPrevCost", "UnitPrevCT",
                "UnitPrevHP", "UnitPrevATK", "UnitPrevDPS", "UnitPrevDesc", "UnitPrevInstrumentIcon", "UiAuraVsIconList", "UnitPrevGuardIcon",
                "UnitPrevGuardText", "UnitPrevPenetrationIcon", "UnitPrevPenetrationText");
        }

        // Home's scout movie: one non-looping animation longer than its sound timeline (4.4 s); the skip button and the
        // rare-draw effect start hidden, and the effect goes out by itself (nothing in code hides it again).
        static void GachaMovie(HomeSceneManager home)
        {
            home.GachaMovie.skeletonDataAsset.Define("animation", 6f);
            foreach (var hidden in new Component[] { home.GachaMovie, home.GachaMovieSkipBtn }) hidden.gameObject.SetActive(false);
            home.GachaEffect.AddComponent<SelfDisableByTimer>().selfdisable_in = 2f;
            home.GachaEffect.SetActive(false);
        }

        // ---- node prefabs ----

        static GameObject UnitNode() => ListNode<UiUnitNode>();

        static GameObject SupportNode() => ListNode<UiPtEditSupportNode>();

        static GameObject AuraNode() => ListNode<UiAuraIconNode>();

        static GameObject ListNode<T>(Action<T> setup = null) where T : Component => Engine.BuildAsset(() =>
        {
            var go = new GameObject(typeof(T).Name);
            go.AddComponent<RectTransform>();
            var node = New(go.AddComponent<T>());
            setup?.Invoke(node);
            return go;
        });

        static void Lists(Component owner, params (string field, GameObject node)[] lists)
        {
            foreach (var (field, node) in lists) Serialized.Get<UiNodeList>(owner, field).NodePrefab = node;
        }

        // Puts the named fields' objects under the object of the field box (a preview box shown and hidden as one).
        static void Into(Component owner, string box, params string[] fields) =>
            Parent(Serialized.Get<object>(owner, box), fields.Select(f => Serialized.Get<object>(owner, f)).ToArray());
    }
}
