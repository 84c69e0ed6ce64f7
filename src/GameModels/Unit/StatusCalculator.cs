/*
 * Derives unit stats from master data and scores them. The base CalcUnitParameter grows HP and
 * Power linearly with level, copies the remaining stats, then folds in equipped talents. The
 * trophy overload wraps that result with ratio and additive bonuses, and CalcUnitParameterWithAura
 * passes the talent-free base result through ApplyAuraBuffParameter. The score methods combine a
 * Parameter's HP and Power with the unit's own master values into attack and defense scores scaled
 * per 25 cost, and CalcTotalScore floors their sum. RandomizeInt and CalcSupportCardDamage are
 * standalone helpers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameModels.Unit
{
	/// <summary>
	/// ステータス計算
	/// </summary>
	public class StatusCalculator
	{
		/// <summary>マスターデータ管理</summary>
		private static MasterDataManager MasterDataManager;

		/// <summary>
		/// ユニットのステータスを計算
		/// </summary>
		/// <param name="unitEntity">ユニットエンティティ</param>
		/// <param name="level">レベル</param>
		/// <param name="totalTrophyBonusEntity">トロフィーボーナスの合計</param>
		/// <param name="talentIdList">装備中の特性IDリスト</param>
		public static Parameter CalcUnitParameter(MstUnitEntity unitEntity, int level, MstTrophyBonusEntity totalTrophyBonusEntity, List<int> talentIdList)
		{
			// Talents are applied first, so the trophy HP and Power ratios also multiply talent
			// bonuses.
			var returnParameter = CalcUnitParameter(unitEntity, level, talentIdList);

			// HP and Power are scaled by (1 + ratio) and rounded up, e.g. HP 140 with HpRatioBonus
			// 0.5 gives 210; colour values get the bonus added instead, while Defense, Penetration
			// and KnockbackRatio pass through untouched.
			return new Parameter
			{
				ParameterType = Enums.ParameterType.Unit,
				HP = (int)Math.Ceiling( returnParameter.HP * ( 1 + totalTrophyBonusEntity.HpRatioBonus)),
				Power = (int)Math.Ceiling(returnParameter.Power * (1 + totalTrophyBonusEntity.PowerRatioBonus)),
				Defense = returnParameter.Defense,
				Penetration = returnParameter.Penetration,
				KnockbackRatio = returnParameter.KnockbackRatio, 
				BlueAttack = returnParameter.BlueAttack + totalTrophyBonusEntity.BluePowerRatioBonus,
				BlueDefense = returnParameter.BlueDefense + totalTrophyBonusEntity.BlueDefenseRatioBonus,
				BlueKnock = returnParameter.BlueKnock + totalTrophyBonusEntity.BlueKnockRatioBonus,
				RedAttack = returnParameter.RedAttack + totalTrophyBonusEntity.RedPowerRatioBonus,
				RedDefense = returnParameter.RedDefense + totalTrophyBonusEntity.RedDefenseRatioBonus, 
				RedKnock = returnParameter.RedKnock + totalTrophyBonusEntity.RedKnockRatioBonus,
				BlackAttack = returnParameter.BlackAttack + totalTrophyBonusEntity.BlackPowerRatioBonus, 
				BlackDefense = returnParameter.BlackDefense + totalTrophyBonusEntity.BlackDefenseRatioBonus, 
				BlackKnock = returnParameter.BlackKnock + totalTrophyBonusEntity.BlackKnockRatioBonus, 
				GoldAttack = returnParameter.GoldAttack + totalTrophyBonusEntity.GoldPowerRatioBonus, 
				GoldDefense = returnParameter.GoldDefense + totalTrophyBonusEntity.GoldDefenseRatioBonus, 
				GoldKnock = returnParameter.GoldKnock + totalTrophyBonusEntity.GoldKnockRatioBonus
			};
		}

		/// <summary>
		/// ユニットのステータスを計算(オーラ対応版)
		/// </summary>
		/// <param name="unitEntity">ユニットエンティティ</param>
		/// <param name="level">レベル</param>
		/// <param name="aura">オーラの種別</param>
		public static Parameter CalcUnitParameterWithAura(
			MstUnitEntity unitEntity,
			int level,
			Enums.Aura aura = Enums.Aura.None)
		{
			// Talents are not passed here, so aura results start from the plain level-based stats.
			return ApplyAuraBuffParameter(CalcUnitParameter(unitEntity, level), aura);
		}

		/// <summary>
		/// ユニットのステータスを計算(オーラや特性は考慮しない基礎値)
		/// </summary>
		/// <param name="entity">エンティティ</param>
		/// <param name="level">レベル</param>
		/// <param name="talentIdList">装備中の特性IDリスト</param>
		public static Parameter CalcUnitParameter(MstUnitEntity entity, int level, List<int> talentIdList = null)
		{
			var parameter = new Parameter();
			parameter.ParameterType = Enums.ParameterType.Unit;
			// Linear growth from level 1, e.g. InitialHP 100, GrowthHP 10 and level 5 give 100 +
			// 10 * 4 = 140; level 1 yields the initial value.
			parameter.HP = entity.InitialHP + entity.GrowthHP * (level - 1);
			parameter.Power = entity.InitialPower + entity.GrowthPower * (level-1);
			parameter.Defense = entity.Defense;
			parameter.Penetration = entity.Penetration;
			parameter.KnockbackRatio = entity.KnockbackRatio;
			parameter.BlueAttack = entity.BlueAttack;
			parameter.BlueDefense = entity.BlueDefense;
			parameter.BlueKnock = entity.BlueKnock;
			parameter.RedAttack = entity.RedAttack;
			parameter.RedDefense = entity.RedDefense;
			parameter.RedKnock = entity.RedKnock;
			parameter.BlackAttack = entity.BlackAttack;
			parameter.BlackDefense = entity.BlackDefense;
			parameter.BlackKnock = entity.BlackKnock;
			parameter.GoldAttack = entity.GoldAttack;
			parameter.GoldDefense = entity.GoldDefense;
			parameter.GoldKnock = entity.GoldKnock;

			// A null or empty list skips the talent step and leaves the base values.
			if (talentIdList != null && talentIdList.Count > 0)
			{
				parameter = AbilityModel.SumTalentBonusToParam(parameter, talentIdList);
			}
			
			return parameter;
		}

		/// <summary>
		/// オーラを補正したステータスを計算
		/// </summary>
		public static Parameter ApplyAuraBuffParameter(Parameter parameter, Enums.Aura aura)
		{
			// The aura is applied to a new Parameter summed with the input rather than to the
			// input itself.
			var auraParameter = new Parameter().SumParameter(parameter);

			// None and any unlisted aura return the values as they are.
			switch (aura)
			{
				case Enums.Aura.Blue:
					auraParameter.HP *= 2;
					break;
				case Enums.Aura.Red:
					auraParameter.HP *= 2;
					auraParameter.Power *= 2;
					break;
				case Enums.Aura.Black:
					auraParameter.Defense += 0.5f;
					auraParameter.HP *= 2;
					auraParameter.Power *= 2;
					
					// Defense is capped at 1, e.g. 0.7 + 0.5 = 1.2 becomes 1.
					if (auraParameter.Defense > 1f)
					{
						auraParameter.Defense = 1f;
					}
					break;
				case Enums.Aura.Gold:
					auraParameter.Defense += 0.6f;
					auraParameter.HP *= 3;
					auraParameter.Power *= 2;
					
					// Penetration receives its bonus with no cap, unlike Defense.
					auraParameter.Penetration += 0.3f;
					if (auraParameter.Defense > 1f)
					{
						auraParameter.Defense = 1f;
					}
					break;
			}
			
			return auraParameter;
		}

		public static int RandomizeInt(int num, int range){
			// The spread is range percent of num rounded up, e.g. num 100 and range 10 give x =
			// 10; the int overload of Random.Range excludes its maximum, so results fall in 90 to
			// 109.
			var x = Mathf.CeilToInt( num * range * 0.01f);
			return UnityEngine.Random.Range(num - x ,num + x);
		}
		/// <summary>
		/// 支援カードの被ダメージを算出
		/// </summary>
		/// <param name="supportCardPower">支援カードの攻撃力</param>
		/// <param name="avgUnitLevel">全ユニットの平均レベル</param>
		/// <returns>支援カードの被ダメージ</returns>
		public static int CalcSupportCardDamage(int supportCardPower, float avgUnitLevel)
		{
			// Damage scales with average level, e.g. power 100 at average level 1 gives 100 * 10 /
			// 10 = 100, and at level 11 gives 200.
			var x = supportCardPower * (avgUnitLevel + 9) / 10;
			return Mathf.RoundToInt(x);
		}

		/// <summary>
		/// 攻撃力スコアを算出(サムネイル表示用と合わせること)
		/// 小数点以下もそのまま返す
		/// </summary>
		public static float CalcAttackScore(Parameter parameter, MstUnitEntity mstUnitEntity)
		{
			// 攻撃間隔補正
			var x = parameter.Power / mstUnitEntity.AtkDuration;

			// 範囲補正
			var atkTypeCorrection = 7f; //単体
			// Single-target units divide attack by 7; multi-target units divide by 2.2 in the back
			// row or 2.6 in the front or middle.
			if (mstUnitEntity.AtkTargetType == Enums.AttackTargetType.Single)
			{
				atkTypeCorrection = 7f;
			}
			else
			{
				if (mstUnitEntity.Formation == Enums.Formation.Back)
				{
					atkTypeCorrection = 2.2f; //後衛複数体
				}
				else
				{
					atkTypeCorrection = 2.6f; //前衛or中衛複数体
				}
			}

			// 配置補正
			float formationCorrection = 1; //前衛,中衛
			// Back-row units get a 1.15 multiplier on top of their target-type divisor.
			if (mstUnitEntity.Formation == Enums.Formation.Back)
			{
				formationCorrection = 1.15f; //後衛
			}

			// 回復補正
			var healCorrection = 1f; //回復（単体）
			if (mstUnitEntity.AttackType == Enums.AttackType.Heal && mstUnitEntity.AtkTargetType == Enums.AttackTargetType.Multiple)
			{
				healCorrection = 1.2f; //回復（複数）
			}

			//移動補正（遅いユニットは足が速いコスト高ユニットにより大きな補正がかかる）
			var moveCorrection = (mstUnitEntity.WalkSpeed - 1) * 0.1f * mstUnitEntity.Cost;

			//コスト補正（コストの高いユニットは高めの補正をかける）
			var costCorrection = 1f;
			// Costs above 30 get 1.5, costs above 24 up to 30 get 1.25, and lower costs stay at 1.
			if (mstUnitEntity.Cost > 30)
			{
				costCorrection = 1.5f;
			}
			else if (mstUnitEntity.Cost > 24)
			{
				costCorrection = 1.25f;
			}

			//貫通ベースアップ補正
			var penetrationCorrection = mstUnitEntity.Penetration * 0.5f;

			// The move term is added before the multipliers, e.g. WalkSpeed 2 and Cost 10 add (2 -
			// 1) * 0.1 * 10 = 1 to Power per attack duration divided by the target divisor.
			var attack = (x / atkTypeCorrection + moveCorrection) * costCorrection * mstUnitEntity.AtkScoreAdjust * formationCorrection * healCorrection * (1 + penetrationCorrection);

			// 特殊補正
			var specialCorrection = mstUnitEntity.BlueAttack * 0.2f + mstUnitEntity.BlueKnock * 0.14f +
									mstUnitEntity.RedAttack * 0.3f + mstUnitEntity.RedKnock * 0.2f +
									mstUnitEntity.BlackAttack * 0.3f + mstUnitEntity.BlackKnock * 0.2f +
									mstUnitEntity.GoldAttack * 0.3f + mstUnitEntity.GoldKnock * 0.2f;
			
			// The colour bonuses and penetration come from the master entity, not from parameter,
			// so trophy, talent and aura changes to those values do not move the score; dividing
			// by Cost and multiplying by 25 expresses the score per 25 cost.
			return attack * (specialCorrection + 1) / mstUnitEntity.Cost * 25;
		}

		/// <summary>
		/// 防御力スコアを算出(サムネイル表示用と合わせること)
		/// 小数点以下もそのまま返す
		/// </summary>
		public static float CalcDefenseScore(Parameter parameter, MstUnitEntity mstUnitEntity)
		{
			// 配置補正
			float fixedNum = 70;
			// Front divides HP by 70, middle by 50 and back by 35, so a rear unit with equal HP
			// scores twice as high as a front one.
			switch (mstUnitEntity.Formation)
			{
				case Enums.Formation.Front:
					fixedNum = 70;
					break;
				case Enums.Formation.Mid:
					fixedNum = 50;
					break;
				case Enums.Formation.Back:
					fixedNum = 35;
					break;
			}
			var fixedNumX = 1f; //通常
			// Cost 1 and 2 get 0.7 and 0.9, 25 to 30 get 1.1, above 30 get 1.2, and all other
			// costs stay at 1.
			if (mstUnitEntity.Cost == 1)
			{
				fixedNumX = 0.7f; //コスト1
			}
			else if (mstUnitEntity.Cost == 2)
			{
				fixedNumX = 0.9f; //コスト2
			}
			else if (mstUnitEntity.Cost > 30)
			{
				fixedNumX = 1.2f; //コスト31以上
			}
			else if (mstUnitEntity.Cost > 24)
			{
				fixedNumX = 1.1f; //コスト25~30
			}

			// Worked case: a front unit with cost 10, HP 700 and master Defense 0 gives 700 / 70 *
			// 1 * 1 = 10, and with no colour defense the result is 10 / 10 * 25 = 25; Defense here
			// is the master value, so an aura's Defense bonus is not counted, though its HP boost
			// is.
			var defense = parameter.HP / fixedNum * fixedNumX * (1 + mstUnitEntity.Defense);
			
			// 特殊補正
			var specialCorrection = mstUnitEntity.BlueDefense * 0.4f + mstUnitEntity.RedDefense * 0.5f +
									mstUnitEntity.BlackDefense * 0.6f + mstUnitEntity.GoldDefense * 0.6f;
			
			return defense * (1 + specialCorrection) / mstUnitEntity.Cost * 25;
		}

		/// <summary>
		/// ステータススコアを算出(サムネイル表示用と合わせること)
		/// </summary>
		public static int CalcTotalScore(Parameter parameter, MstUnitEntity mstUnitEntity)
		{
			// Rounds down, so a float total of 49.9 displays as 49.
			return Mathf.FloorToInt(CalcTotalScoreByFloat(parameter, mstUnitEntity));
		}
		
		/// <summary>
		/// ステータススコアを少数で返す（ソート用）
		/// </summary>
		/// <param name="parameter"></param>
		/// <param name="mstUnitEntity"></param>
		/// <returns></returns>
		public static float CalcTotalScoreByFloat(Parameter parameter, MstUnitEntity mstUnitEntity)
		{
			return CalcAttackScore(parameter, mstUnitEntity) + CalcDefenseScore(parameter, mstUnitEntity);
		}
	}
}
