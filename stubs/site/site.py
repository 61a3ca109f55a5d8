#!/usr/bin/env python3
"""Stands in for the children's radio station's web site and its cdnN.deti.fm MP3 servers.

An HTTP server meant to be used as the proxy (http_proxy) of fmloader: it answers by the host and
path of the asked URL. http://www.deti.fm/programs lists the programmes of site.json, each
/program_child/uid/N/kwN/N page holds a programme's description and episodes, and
http://cdnN.deti.fm/vardata/<file> is an MP3 of silent MPEG-2 Layer III frames (1000 bytes a
second) lasting at least the episode's seconds. A programme marked missing answers 404.
Usage: site.py PORT (0 picks a free port); it prints the port it listens on.
"""
import html, json, os, sys
from http.server import HTTPServer, BaseHTTPRequestHandler
from socketserver import ThreadingMixIn
from urllib.parse import urlsplit, unquote

with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "site.json"), encoding="utf-8") as f:
    PROGRAMMES = json.load(f)["programmes"]

# 8 kbit/s, 24 kHz, mono, no padding: 24 bytes a frame, 1000 bytes a second.
FRAME = bytes([0xFF, 0xF3, 0x14, 0xC0]) + bytes(20)


def page_path(p):
    return "/program_child/uid/%d/kw%d/%d" % (p["uid"], p["uid"], p["uid"])


def answer(host, path):
    """Returns (status, content type, body) for the asked host and path."""
    if host == "www.deti.fm" and path == "/programs":
        links = "".join('<li><a href="%s" class="latest__link">%s</a></li>\n' % (page_path(p), p["title"])
                        for p in PROGRAMMES)
        return 200, "text/html; charset=utf-8", ("<html><body><ul>\n%s</ul></body></html>" % links).encode()
    for p in PROGRAMMES:
        if host == "www.deti.fm" and path == page_path(p) and not p.get("missing"):
            tracks = "".join('<div><audio src="http://cdn%d.deti.fm/vardata/%s"></audio>'
                             '<p class="podcasts__track-name-paragraph">%s</p></div>\n'
                             % (e["cdn"], e["file"], html.escape(e["title"])) for e in p["episodes"])
            body = '<html><body><div class="programs-archive__description">%s</div>\n%s</body></html>' % (
                html.escape(p["description"]), tracks)
            return 200, "text/html; charset=utf-8", body.encode()
        for e in p["episodes"]:
            if host == "cdn%d.deti.fm" % e["cdn"] and path == "/vardata/" + e["file"] and not p.get("missing"):
                return 200, "audio/mpeg", FRAME * -(-e["seconds"] * 1000 // len(FRAME))
    return 404, "text/plain", b"not found"


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        host = (url.hostname or self.headers.get("Host", "").split(":")[0]).lower()
        status, kind, body = answer(host, unquote(url.path))
        self.send_response(status)
        self.send_header("Content-Type", kind)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, *args):
        pass


class Server(ThreadingMixIn, HTTPServer):
    daemon_threads = True


if __name__ == "__main__":
    server = Server(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 8080), Handler)
    print(server.server_address[1], flush=True)
    server.serve_forever()
