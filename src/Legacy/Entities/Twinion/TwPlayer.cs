/*
 * Player for game ID 2, built on YsPlayer. It uses Twinion asset data to decide whether a learned
 * skill or spell can be used now.
 */
using BELRIRA.Core;
using BELRIRA.Core.IO;
using BELRIRA.Legacy.Assets;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Entities.Yserbius;
using BELRIRA.Legacy.Systems.Battle;

namespace BELRIRA.Legacy.Entities.Twinion
{
  internal class TwPlayer : YsPlayer
  {
    public override bool ClientOnly_CanUseSkill( int skillID, bool isSpell, bool isCombat, out ETypeOfTarget targetType, out string description )
    {
      targetType = ETypeOfTarget.Self;
      description = null;

      // Levels are one-indexed, so an unlearned level of 0 becomes -1 and returns false with the
      // defaults set above.
      int skillLevelIdx = ( isSpell ? GetSpellLevelOneIndexed( skillID ) : GetSkillLevelOneIndexed( skillID ) ) - 1;
      if ( skillLevelIdx < 0 )
        return false;

      var assetProv = CoreBusServices.Get<TwinionAssetProvider>( true );
      var skill = isSpell ? assetProv.GetSpellData( skillID ) : assetProv.GetSkillData( skillID );

      // The target type and description are set before the CanUse check, so callers get them even
      // when use is refused.
      targetType = skill.TargetType( skillLevelIdx );
      description = skill.Name + " - " + Localized.Get( isSpell ? 9008 : 9009, true )[skillID];
      if ( !skill.CanUse( isCombat, skillLevelIdx ) )
        return false;

      return true;
    }

    private void ServerOnly_Serialize( IWriter writer, ECharacterSerialization sections )
    {
    }

    private void ServerOnly_Deserialize( IReader reader, ECharacterSerialization sections )
    {
    }

    public override int GameID => 2;

    public TwPlayer( Serial serial ) : base( serial )
    {
    }
  }
}
