/// <summary>
/// Base of every master data row. Rows expose { get; private set; } properties named like the CSV
/// columns; MasterTableBase fills them.
/// </summary>
public class MasterBase {
}
