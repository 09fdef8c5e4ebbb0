/// <summary>
/// Holds two internal string constants with tool version labels and has no behaviour.
/// </summary>
internal class ProcessedByFody
{
	internal const string FodyVersion = "4.0.2.0";

	internal const string Costura = "3.3.3.0";
}
