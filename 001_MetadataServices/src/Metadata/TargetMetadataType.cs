/*
 * Names the source that a translation lookup reads from; ITranslationMetadataService.Get uses
 * Current when the caller names none.
 */
namespace MetadataServices.Metadata
{
    public enum TargetMetadataType
    {
        /// <summary>
        /// Being first, Current has value 0, so default(TargetMetadataType) is Current.
        /// </summary>
        Current,
        Products,
        /// <summary>
        /// Values follow declaration order, so inserting or reordering changes the numbers of all
        /// later members; names differing only by case, such as None and NONE, are separate
        /// members.
        /// </summary>
        GlobalText,
        // Further targets that callers name; Get reads each of them from the shared texts.
        ActiveHelp, All, Application, BP, Client, Common, Content, DEFAULT, DIAGNOSTIC, DTCLiteral, Default, DemoMnemonic, Display, ECU, EngineeringDescription, FrameworkResource, GUI, General, Generic, GetDisplayText, Id, Identifier, Internal, LAST, LB, LogView, Mdss, Mnemonic, NONE, None, OPTIONAL, PROGRAMMING_MESSAGE, PRT, PageMessage, Parameter, REPORT, RESOURCE, RESULT, RawMnemonic, ReadTranslation, SERVICE, STANDARD, SYS, Shared, State, Static, String, TEST_OUTCOME_POSTFIX, TEXT, TablesCategories, Tag, Title, Tooltip, Translation, TranslationToken, Translations, UI, UNKNOWN, Unit, User, UserInterface, View, Web, Window, cpp, vehicleinfo, BP74E
    }
}
