/*
 * Declares an empty public class, suppressing missing-XML-comment warnings around it.
 */
#pragma warning disable 1591

namespace lornelix.Data.DataAccess.AppDataConfigTableAdapters {
    
    
    public class deSideDataConfig {
        public deSideDataConfig() {
        }
    }
}

#pragma warning restore 1591
