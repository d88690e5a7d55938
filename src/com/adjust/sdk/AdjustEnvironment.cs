/*
 * Adjust SDK environment, either Sandbox or Production, with Sandbox as the zero default.
 */
using com.adjust.sdk;

namespace com.adjust.sdk {
    public enum AdjustEnvironment {
            Sandbox,
            Production
        }
}
