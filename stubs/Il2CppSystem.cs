// Doublure d'Il2CppSystem, la bibliothèque de base du jeu vue par Il2CppInterop, qu'aucun
// registre ne sert ici : sa liste est celle de .NET.
namespace Il2CppSystem.Collections.Generic;

public class List<T> : global::System.Collections.Generic.List<T>;
