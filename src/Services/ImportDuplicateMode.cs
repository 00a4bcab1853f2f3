/*
 * Three options for handling duplicates during an import.
 */
namespace BartenderHelper.Services;

public enum ImportDuplicateMode
{
    SkipExisting,
    Overwrite,
    KeepBoth
}
