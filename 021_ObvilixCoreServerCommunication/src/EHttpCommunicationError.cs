/*
 * Error codes for HTTP file communication, each tagged with a Description string; numbering starts
 * at 10000, so FileNotFound is 10001 and Error_Delete, the last member, is 10008.
 */
using Obvilix.Console.SDK;
using System.ComponentModel;

namespace Obvilix.CoreServer.Communication
{
	public enum EHttpCommunicationError
	{
		[Description("tag_tar_no_failure")]
		None = 10000,
		[Description("tag_ftcr_FileNotFound")]
		FileNotFound,
		[Description("tag_ftcr_CannotCreateDestinationFile")]
		CannotCreateDestinationFile,
		[Description("tag_ftcr_CommunicationChannelError")]
		CommunicationChannelError,
		[Description("tag_ftcr_DestinationFileExists")]
		DestinationFileExists,
		[Description("tag_ftcr_SourceFileAccessError")]
		SourceFileAccessError,
		[Description("tag_ftcr_GeneralError")]
		Error,

        [Description("tag_ftcr_GeneralSendError")]
        Error_Send,

        [Description("tag_ftcr_GeneralDeleteError")]
        Error_Delete,
    }
}
