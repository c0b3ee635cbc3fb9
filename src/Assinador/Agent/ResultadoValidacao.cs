/*
 * Carries a validation outcome: validity flag, error text, chain entries, root and revocation
 * entries.
 */
using System.Collections.Generic;

namespace Assinador.Agent {
    public sealed record ResultadoValidacao(
        bool valido,
        string erro,
        IReadOnlyList<string> cadeia,
        string raiz,
        IReadOnlyList<string> revogacao);
}
