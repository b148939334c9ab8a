/*
 * How a path relates to TB folders and encryption, and the stages of a folder conversion: queued,
 * counting, converting, then completed or canceled; both enums have UNKNOWN at zero.
 */
namespace tbmgr.Model
{

    public enum FileFolderState 
    {
        PATH_IS_UNKNOWN,
        PATH_IS_FORBIDDEN,
        PATH_IS_FOR_A_DIFFERENT_TB,
        PATH_IS_A_TBFOLDER,
        PATH_IS_A_SUBFOLDER_OF_A_TBFOLDER,
        PATH_HAS_A_TB_SUBFOLDER,
        PATH_IS_JUST_A_REGULAR_FOLDER,
        PATH_IS_JUST_AN_ENCRYPTED_FILE,
        PATH_IS_ENCRYPTED_IN_A_TBFOLDER,
        PATH_IS_JUST_A_REGULAR_FILE,
    };

    public enum FolderConversionStatus
    {
        CONV_STATUS_UNKNOWN,
        CONV_STATUS_QUEUED,
        CONV_STATUS_COUNTING,
        CONV_STATUS_CONVERTING,
        CONV_STATUS_COMPLETED,
        CONV_STATUS_CANCELED,
    }

}
