/*
 * Page mode with a single member, Default, whose value is 0.
 */
namespace AcroPdfEventBridge {
    enum PageMode {
        Default,
    }
}
