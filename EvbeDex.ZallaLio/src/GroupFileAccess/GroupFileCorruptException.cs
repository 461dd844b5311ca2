/*
 * Exception whose message reports that the group file at the given path is corrupt.
 */
using System;

namespace EvbeDex.ZallaLio.GroupFileAccess
{
    public class GroupFileCorruptException : Exception
    {
        public GroupFileCorruptException( string filePath )
            : base( "The group file " + filePath + " is corrupt" )
        {
        }
    }
}
