namespace BRAVANIA.Recipe.Abstractions;

/// <summary>Recipe store of the machine, handed in by the host.</summary>
public interface IRecipeService
{
    IEnumerable<string> GetRecipeNames();

    string? CurrentRecipeName { get; }

    Task<bool> SwitchRecipeAsync(string recipeName);
}
