/*
 * Holds a pair of strings named Antecedent and Dependent.
 */
using System.Management;

namespace Kingdee.DRAVEZA.MobAppSer {
    public struct ShieldControllerDevice {
        public string Antecedent;
        public string Dependent;
    }
}
