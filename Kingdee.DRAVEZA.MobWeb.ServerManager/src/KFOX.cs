/*
 * Wraps an externally defined utility class. Add forwards both integers to the base interface's
 * Add, discards what it yields and returns 1, while KFOXClass hands out one shared instance that
 * is created on first access.
 */
namespace Kingdee.DRAVEZA.MobWeb.ServerManager
{
    public class BaseUtilClass : KFOX.BaseUtilClass
    {
        // Methods
        public static long Add(int p, int q)
        {
            KFOX.BaseUtil o = new KFOX.BaseUtilClass();
            ((KFOX.IBaseUtil)o).Add(p, q);
            return 1;
        }
    }

    public class KFOXClass
    {
        private static BaseUtilClass f_BaseUtilClass;

        // Properties
        public static BaseUtilClass _BaseUtilClass
        {
            get
            {
                if (f_BaseUtilClass == null)
                {
                    f_BaseUtilClass = new BaseUtilClass();
                }
                return f_BaseUtilClass;
            }
        }

    }
}
