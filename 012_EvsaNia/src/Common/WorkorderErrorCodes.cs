/*
 * Error codes for work order, image and template operations, sending to SCM, and disk access. The
 * enum is int-backed and every value is explicit and distinct. Casting a raw code to it therefore
 * maps back to exactly one name on an exact match, and members can be reordered without changing
 * any code.
 */
namespace EvsaNia.Common
{
    public enum WorkorderErrorCodes : int
    {

        MLS_LOCKED = 0x09013102,
        //Workorder Error Codes (0xApplicationId + ModuleId + ErrorId + DomainId + SeverityCode)
        UNKNOWN_ERROR_IN_CHANGING_WORKORDER_STATUS = 0x09014001,
        UNKNOWN_ERROR_IN_CREATING_WORKORDER = 0x09014101,
        WORKORDER_REQUIRED_DETAILS_MISSING_ERROR = 0x09014102,
        UNKNOWN_ERROR_IN_DELETING_WORKORDER = 0x09014201,
        UNKNOWN_ERROR_IN_CREATING_IMAGE = 0x09018001,
        ADDING_IMAGE_ON_INACTIVE_WORKORDER_ERROR = 0x09018002,
        IMAGE_REQUIRED_DETAILS_MISSING_ERROR = 0x09018003,
        /// <summary>
        /// Members are not listed in numeric order, as this template code among the image codes
        /// shows, so look codes up by value rather than by position.
        /// </summary>
        TEMPLATE_REQUIRED_DETAILS_MISSING_ERROR = 0x09018403,
        IMAGE_NAME_ALREADY_EXIST = 0x09018004,
        IMAGEDATA_INITIALIZATION_FAILED = 0x09018005,
        ACTIVE_WORKORDER_IMAGE_ERROR = 0x09018102,
        IMAGE_IMPORT_FAILED_ERROR = 0x09018201,
        CORRUPT_IMAGE_IMPORT_ERROR = 0x09018202,
        INCOMPATIBLE_IMAGE_IMPORT_ERROR = 0x09018203,
        EXPORT_IMAGE_FAILED = 0x09018301,
        EXPORT_IMAGE_ALREADY_EXIST = 0x09018302,
        FAILED_TO_CONNECT_TO_IMAGE = 0x0901000F,
        FAILED_TO_CREATE_TEMPLATE = 0x09018401,
        TEMPLATE_ALREADY_EXIST = 0x09018402,
        CORRUPT_TEMPLATE_IMPORT_ERROR = 0x09019102,
        INCOMPATIBLE_TEMPLATE_IMPORT_ERROR = 0x09019104,
        OVERRIDE_TEMPLATE = 0x09019103,
        OVERRIDE_IMAGE = 0x09018204,
        EXPORT_TEMPLATE_UNKNOWN_ERROR = 0x09019201,
        EXPORT_TEMPLATE_ALREADY_EXIST = 0x09019202,
        SEND_TO_SCM_UNKNOWN_ERROR = 0x09019301,
        SEND_TO_SCM_PARAMETER_WRITE_FAILED = 0x09019302,
        NOT_ENOUGH_DISK_SPACE = 0x09000201,
        ACCESS_TO_DISK_IS_DENIED = 0x09000202,
        TEMPLATE_IMPORT_FAILED = 0x09019101,
        /// <summary>
        /// This member has the same name as one in ParametersErrorCodes but a different value, so
        /// qualify it with the enum type when converting.
        /// </summary>
        VEHICLE_SPEED_IS_GREATER_THAN_ZERO = 0x09019303,
        CREATE_IMAGE_READ_FAILED = 0x09018006,
    }
}
