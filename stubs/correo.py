#!/usr/bin/python3
# Stand-in (reemplazo local) del servidor de correo smtp.gmail.com:587 que usa
# MainClass.EnviarAnyMail: SMTP en 127.0.0.1:587 con STARTTLS obligatorio (certificado de
# smtp.gmail.com firmado por una CA local) y un login que siempre acepta. Guarda cada mensaje que
# recibe (remitente, destinatarios, asunto y cuerpo) como un archivo en la carpeta indicada.
# Uso: correo.py CARPETA CERTIFICADO LLAVE
import email
import email.policy
import os
import ssl
import sys
import time
from aiosmtpd.controller import Controller
from aiosmtpd.smtp import AuthResult

carpeta, certificado, llave = sys.argv[1:4]


class Guardar:
    async def handle_DATA(self, server, session, envelope):
        msg = email.message_from_bytes(envelope.content, policy=email.policy.default)
        cuerpo = msg.get_body(("plain", "html"))
        texto = "De: %s\nPara: %s\nAsunto: %s\n\n%s" % (
            envelope.mail_from, ", ".join(envelope.rcpt_tos), msg["subject"],
            cuerpo.get_content() if cuerpo else "")
        nombre = os.path.join(carpeta, "%.6f_%d.txt" % (time.time(), os.getpid()))
        with open(nombre, "w") as f:
            f.write(texto)
        return "250 OK"


def aceptar(server, session, envelope, mechanism, auth_data):
    return AuthResult(success=True)


if __name__ == "__main__":
    os.makedirs(carpeta, exist_ok=True)
    tls = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
    tls.load_cert_chain(certificado, llave)
    tls.set_ciphers("DEFAULT:@SECLEVEL=0")
    tls.minimum_version = ssl.TLSVersion.TLSv1
    Controller(Guardar(), hostname="127.0.0.1", port=587, tls_context=tls, require_starttls=True,
               authenticator=aceptar, auth_require_tls=True).start()
    while True:
        time.sleep(3600)
