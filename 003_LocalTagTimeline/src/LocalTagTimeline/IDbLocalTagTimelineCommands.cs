/*
 * Declares factories that build unexecuted database commands, each scoped to one timeline by its
 * integer id.
 */
using System.Data;

namespace Oblatix.ManicTime.Common.TagSources.LocalTagTimeline
{
    public interface IDbLocalTagTimelineCommands
    {
        IDbCommand CreateGetCurrentTimestamp(int timelineId);

        IDbCommand CreateGetDistinctTagsWithNotes(int timelineId);
    }
}
