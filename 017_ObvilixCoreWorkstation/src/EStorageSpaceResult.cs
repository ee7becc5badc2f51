/*
 * Lists the outcomes and states that storage-space and media operations report, from creation and
 * formatting progress to specific failures.
 */
namespace Obvilix.CoreWorkstation
{
    public enum EStorageSpaceResult
    {
        /// <summary>
        /// No member sets a value, so the 19 members are numbered 0 to 18 in declaration order, and
        /// reordering them changes their numbers.
        /// </summary>
        storageSpaceIsCreating,
        storageSpaceIsFormatting,
        storageSpaceIsReady,
        storageSpaceRequiresReboot,
        storageSpaceRequiresFormatting,
        storageSpaceDoesNotExist,
        storageSpaceAlreadyExist,
        storageSpaceStatusUnknown,
        mediaIsReady,
        mediaRequiresFormatting,
        success,
        failedToCreateStorageSpace,
        failedToCreateStorageSpaceDueToInsufficientSpace,
        failedToRemoveStorageSpace,
        failedToFormatStorageSpace,
        failedToRetrieveStorageSpacePath,
        failedToRetrieveStorageSpaceRoot,
        failed,
        notAStorageSpace,
    }
}
