/*
 * Empty message; LocationListViewModel sends it right after a ZoomToMessage.
 */
namespace App.Messages {
    public class GotoSectionMessage {
    }
}
