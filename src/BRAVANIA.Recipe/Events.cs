namespace BRAVANIA.Recipe.Events;

/// <summary>Published when the running recipe changes.</summary>
public sealed class RecipeChangedEvent
{
    public string RecipeName { get; set; } = string.Empty;
}
