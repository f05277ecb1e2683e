/*
 * Sets up an alliance message-of-the-day field when the object starts: members with the modify
 * right get an editable input whose submit sends the new text through an alliance modify call,
 * others see a read-only label, and both see the alliance insignia.
 */
using UnityEngine;
using utils;
using world.alliance;

namespace UI
{
	public class MessageOfTheDayView : MonoBehaviour
	{
		UIInput m_input;

		public void Start()
		{
			init();
		}

		public void init()
		{
			m_input = gameObject.GetComponent<UIInput>();

			BoxCollider collider = gameObject.GetComponent<BoxCollider>();
			bool iCanModifyAlliance = Alliance.PlayerAlliance.memberHasRight(net.CYTATEC.instance.getUserId(), "modify");
			// Without its collider the input cannot be clicked, so only members with the modify
			// right can edit.
			collider.enabled = iCanModifyAlliance;

            string MsgOfTheDay = Alliance.PlayerAlliance.Info.Description;
            MsgOfTheDay = (string.IsNullOrEmpty(MsgOfTheDay)) ? null : MsgOfTheDay;
            
            if ( iCanModifyAlliance ) 
			{
                EventDelegate.Add(m_input.onSubmit, () => onSubmitMsgOfTheDay(m_input) );	
				m_input.defaultText = Localizer.lookup("ui", "chat_enter_messageoftheday");
                m_input.value = MsgOfTheDay;
                m_input.hideInput = false;
			}
			else
			{
				NGUIUtils.setLabel(gameObject, "Label Message", MsgOfTheDay);
			}
			
			// insignia	
			Transform transform = UnityUtils.getTransform(gameObject, "Sprite Insignia");
            AllianceBadge.CreateOnSprite(transform.gameObject, Alliance.PlayerAlliance.Info.Insignia, false);
		}

        void onSubmitMsgOfTheDay( UIInput inputComp )
        {
            AllianceInfo info = Alliance.PlayerAlliance.Info;
            // Only the message changes; invitational level and rating requirement are passed back
            // from the current info.
            Alliance.PlayerAlliance.modify(null, null, inputComp.value, info.InvitationalLevel, null, null, info.RatingRequirement, null);
        }
	}
}
