#!/usr/bin/python3
# Stand-in (reemplazo local) de los servicios HTTP que el programa llama, en 127.0.0.1:80, segun el
# nombre de host pedido. Lee lo que de verdad hay en el S3 local (s3rver), sin firmar:
#   videolist.example, videolist-a.example  GET /api/S3Items/{pais}: listado de videoteca/{pais}/
#   monitor.example   GET /registrosmonitoreo/get_IDVersionesOnS3[_Incomplete]?IDPais=N
#   health.example    GET /UpdateStatus/ReportToLog?...: guarda cada reporte en una linea y responde OK
#   videoteca.example GET /videoteca/{pais}/{archivo}: el objeto del bucket videoteca.example
import json
import os
import sys
import urllib.error
import urllib.parse
import urllib.request
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

S3 = os.environ.get("AWS_ENDPOINT_URL", "http://127.0.0.1:4568")
LOG_SALUD = sys.argv[1] if len(sys.argv) > 1 else "/var/lib/pvmpg-stubs/health.log"
CUADRANTES = {"0", "1", "2", "3", "4", "5", "99"}
NS = "{*}"


def listar(bucket, prefijo):
    claves, token = [], None
    while True:
        q = {"list-type": "2", "prefix": prefijo}
        if token:
            q["continuation-token"] = token
        url = S3 + "/" + bucket + "?" + urllib.parse.urlencode(q)
        raiz = ET.fromstring(urllib.request.urlopen(url).read())
        claves += [c.find(NS + "Key").text for c in raiz.findall(NS + "Contents")]
        token = raiz.findtext(NS + "NextContinuationToken")
        if raiz.findtext(NS + "IsTruncated") != "true" or not token:
            return claves


def versiones_con_huellas(id_pais):
    versiones = {}
    for clave in listar("sarv", "huellas_versiones/%s/" % id_pais):
        nombre = os.path.splitext(os.path.basename(clave))[0]
        if "_" in nombre:
            version, cuadrante = nombre.rsplit("_", 1)
            versiones.setdefault(version, set()).add(cuadrante)
    return versiones


class Servicios(BaseHTTPRequestHandler):
    def responder(self, codigo, cuerpo, tipo="text/plain"):
        self.send_response(codigo)
        self.send_header("Content-Type", tipo)
        self.send_header("Content-Length", str(len(cuerpo)))
        self.end_headers()
        self.wfile.write(cuerpo)

    def do_GET(self):
        host = (self.headers.get("Host") or "").split(":")[0]
        url = urllib.parse.urlsplit(self.path)
        partes = [urllib.parse.unquote(p) for p in url.path.split("/") if p]
        q = urllib.parse.parse_qs(url.query)
        try:
            if host in ("videolist.example", "videolist-a.example") and partes[:2] == ["api", "S3Items"] and len(partes) == 3:
                items = [{"Key": k, "NombreArchivo": os.path.basename(k)}
                         for k in listar("videoteca.example", "videoteca/%s/" % partes[2])]
                return self.responder(200, json.dumps(items).encode(), "application/json")
            if host == "monitor.example" and partes[:1] == ["registrosmonitoreo"] and len(partes) == 2:
                versiones = versiones_con_huellas(q.get("IDPais", [""])[0])
                if partes[1] == "get_IDVersionesOnS3_Incomplete":
                    versiones = {v: c for v, c in versiones.items() if not CUADRANTES <= c}
                elif partes[1] != "get_IDVersionesOnS3":
                    return self.responder(404, b"")
                return self.responder(200, ",".join(sorted(versiones)).encode())
            if host == "health.example" and url.path == "/UpdateStatus/ReportToLog":
                with open(LOG_SALUD, "a") as f:
                    f.write(urllib.parse.unquote_plus(url.query).replace("\n", " ") + "\n")
                return self.responder(200, b"OK")
            if host == "videoteca.example" and partes[:1] == ["videoteca"]:
                clave = urllib.parse.quote("/".join(partes))
                with urllib.request.urlopen(S3 + "/videoteca.example/" + clave) as r:
                    return self.responder(200, r.read(), "application/octet-stream")
            self.responder(404, b"")
        except urllib.error.HTTPError as e:
            self.responder(e.code, b"")


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", 80), Servicios).serve_forever()
