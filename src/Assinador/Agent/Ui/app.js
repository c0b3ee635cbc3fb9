// Interface local: fala apenas com a API do proprio agente.
const $ = (id) => document.getElementById(id);

async function json(url, opcoes) {
  const resp = await fetch(url, opcoes);
  const corpo = await resp.json();
  if (!resp.ok) throw new Error(corpo.error || corpo.reason || resp.statusText);
  return corpo;
}

async function carregar() {
  try {
    const st = await json("/api/status");
    $("status").textContent = `Agente ${st.version} ativo (${st.provider.store.name}).`;
    const lista = await json("/api/certificates");
    const sel = $("certificados");
    sel.innerHTML = "";
    for (const c of lista.certificates) {
      const op = document.createElement("option");
      op.value = c.id;
      op.textContent = `${c.nome || c.subject} (validade ${c.not_after.substring(0, 10)})`;
      sel.appendChild(op);
    }
    if (lista.certificates.length === 0) $("status").textContent += " Nenhum certificado ICP-Brasil encontrado.";
  } catch (e) {
    $("status").textContent = "Agente indisponivel: " + e.message;
  }
}

$("validar").addEventListener("click", async () => {
  const id = $("certificados").value;
  if (!id) return;
  $("validacao").textContent = "Validando...";
  try {
    const r = await json(`/api/certificates/${id}/validate`);
    $("validacao").textContent = r.valido
      ? "Certificado valido.\nCadeia:\n  " + r.cadeia.join("\n  ") + "\nRevogacao:\n  " + r.revogacao.join("\n  ")
      : "Certificado recusado: " + r.erro;
  } catch (e) {
    $("validacao").textContent = "Erro: " + e.message;
  }
});

$("form-pdf").addEventListener("submit", async (ev) => {
  ev.preventDefault();
  const dados = new FormData(ev.target);
  dados.append("cert_id", $("certificados").value);
  $("resultado-pdf").textContent = "Assinando...";
  try {
    const resp = await fetch("/api/sign-pdf", { method: "POST", body: dados });
    if (!resp.ok) throw new Error((await resp.json()).error);
    const disp = resp.headers.get("Content-Disposition") || "";
    const nome = (disp.match(/filename\*?=(?:UTF-8'')?"?([^";]+)"?/i) || [])[1] || "documento-assinado.pdf";
    const link = document.createElement("a");
    link.href = URL.createObjectURL(await resp.blob());
    link.download = decodeURIComponent(nome);
    link.click();
    setTimeout(() => URL.revokeObjectURL(link.href), 1000);
    $("resultado-pdf").textContent = "PDF assinado: " + link.download;
  } catch (e) {
    $("resultado-pdf").textContent = "Erro: " + e.message;
  }
});

carregar();
