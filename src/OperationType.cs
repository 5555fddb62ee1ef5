/*
 * Two operation kinds; the restore command passes restore to its confirmation dialog.
 */
namespace DimentionLine
{
    public enum OperationType
    {
        save,
        restore
    }
}
