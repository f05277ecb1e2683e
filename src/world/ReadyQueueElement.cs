/*
 * Queue entry for a power that has finished building; it only supplies its id and icon and reports
 * itself as Ready to the base QueueElement.
 */
using settings;
using UnityEngine;

namespace world
{
    public class ReadyQueueElement : QueueElement
    {
        private readonly int id;

        public ReadyQueueElement( Transform parent, PowerTemplate template, int id ) : base( parent, template )
        {
            this.id = id;
        }

        public override int Id
        {
            get { return id; }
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
