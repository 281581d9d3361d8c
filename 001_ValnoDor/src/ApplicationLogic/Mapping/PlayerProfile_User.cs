/*
 * Sets the gender, leg, hand and golf laterality fields that the TinyMapper PlayerProfile-to-User
 * binding ignores. It converts each one with GenderExt or LeftRightExt.ToBase, and it is exported
 * through MEF as an IMappable.
 */
using ValnoDor.Models.Entities;
using ValnoDor.Models.CALDAVIKApi;
using System.ComponentModel.Composition;

namespace ValnoDor.ApplicationLogic.Mapping
{
    [Export(typeof(IMappable<PlayerProfile, User>))]
    public class PlayerProfile_User : IMappable<PlayerProfile, User>
    {
        public void Map(PlayerProfile source, User target = null)
        {
            if (target == null)
            {
                target = new User();
            }

            // Only these four members are set. Every other User field keeps its current value.
            target.Gender = GenderExt.ToBase(source.Gender);
            target.ImpulseLeg = LeftRightExt.ToBase(source.ImpulseLeg);
            target.Handedness = LeftRightExt.ToBase(source.Handedness);
            target.GolfLaterality = LeftRightExt.ToBase(source.GolfLaterality);
        }
    }
}
