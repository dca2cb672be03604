using System;
using System.Collections.Generic;

namespace OMN2Core.Utils
{
    public static class UniqueString
    {
        public static string MakeUnique(List<string> aList, string aString)
        { 
		      string lLocationName = aString;
		      int ii = 1;
		      while (aList.Contains(lLocationName))
		      {
		          lLocationName = aString + " " + ii;
		          ii++;
		      }
		      return lLocationName;
		     }   
    }
}
