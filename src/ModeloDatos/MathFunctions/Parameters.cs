namespace MathFunctions
{
    /// <summary>
    /// Nombres de los parámetros que puede usar una fórmula de MathParser
    /// </summary>
    public enum Parameters
    {
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }
}
