using settings;
using UnityEngine;

namespace world
{
    public class ReadyQueueElement : QueueElement
    {
        public ReadyQueueElement( Transform parent, PowerTemplate template, int id ) : base( parent, template )
        {

        }

        protected override bool Ready
        {
            get { return true; }
        }

        protected override string Icon
        {
            get { return Template.Icon; }
        }
    }
}
