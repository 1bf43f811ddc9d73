#!/usr/bin/env python3
"""Stand-in for the Amap (高德) location service http://apilocate.amap.com/position, which can't be
reached from here. It is an HTTP proxy on 127.0.0.1: point the program at it with
http_proxy=http://127.0.0.1:PORT, and it answers the two requests the program makes, and only those:
  bts=mcc,mnc,lac,cell,signal   (CPublic.FunLBSFromGaoDe)   the cell's location from amap_data.json
  macs=mac,signal,ssid|...      (C_GaoDe.FunWiFiFromGaoDe)  the mean of the access points it knows
as the XML the callers read (status, info, location); when nothing is known, an answer with no location.

  python3 stubs/amap_stub.py [PORT]      (PORT defaults to 8899)
"""
import json, os, sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qs

with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "amap_data.json"), encoding="utf-8") as f:
    DATA = json.load(f)
CELLS = DATA["cells"]
WIFI = {mac.lower(): location for mac, location in DATA["wifi"].items()}


def locate(query):
    """The location ("longitude,latitude") for a bts or macs query, "" when none is known; None for any other query."""
    if "bts" in query:
        return CELLS.get(",".join(query["bts"][0].split(",")[:4]), "")
    if "macs" in query:
        known = [WIFI[ap.split(",")[0].lower()] for ap in query["macs"][0].split("|") if ap.split(",")[0].lower() in WIFI]
        if not known:
            return ""
        points = [[float(v) for v in location.split(",")] for location in known]
        return "%.6f,%.6f" % (sum(p[0] for p in points) / len(points), sum(p[1] for p in points) / len(points))
    return None


class Handler(BaseHTTPRequestHandler):
    def answer(self):
        url = urlsplit(self.path)
        location = locate(parse_qs(url.query)) if url.hostname == "apilocate.amap.com" and url.path == "/position" else None
        if location is None:
            self.send_error(404)
            return
        result = "<result><type>%s</type><location>%s</location></result>" % ("4" if "macs" in url.query else "1", location) if location else ""
        body = ('<?xml version="1.0" encoding="UTF-8"?><response><status>1</status><info>OK</info>'
                '<infocode>10000</infocode>%s</response>' % result).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "application/xml;charset=UTF-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        self.answer()

    def do_POST(self):
        self.rfile.read(int(self.headers.get("Content-Length") or 0))
        self.answer()


if __name__ == "__main__":
    server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 8899), Handler)
    print("amap stand-in on 127.0.0.1:%d" % server.server_port, flush=True)
    server.serve_forever()
