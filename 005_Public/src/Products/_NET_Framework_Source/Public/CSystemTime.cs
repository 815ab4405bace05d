using System;
using System.ComponentModel;
namespace nsoftware.Sys.Internal.Public
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class CSystemTime
    {
        public static void SetSystemTime(DateTime local)
        {
            Microsoft.VisualBasic.DateAndTime.TimeOfDay = local;
            Microsoft.VisualBasic.DateAndTime.Today = local;
        }
    }
}
