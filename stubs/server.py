#!/usr/bin/env python3
"""Stand-in for the game's art and clock server (HOST / CN_TIME_URL).

  /img/<key>.png      the PNG <key>.png from the image folder (404 if none)
  /make_utcdate.php   "year,month,day,hour,minute,second" of the server's clock in UTC
  /input?...          the upload page: answers that the upload form is not served here

Usage: python3 stubs/server.py [--port N] [--img DIR] [--offset SECONDS]
Port 0 picks a free port; the first line printed is "serving on http://127.0.0.1:PORT".
--offset moves the server's clock (to try the game's clock check).
"""
import argparse, datetime, os, sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlparse

args = argparse.ArgumentParser()
args.add_argument("--port", type=int, default=8000)
args.add_argument("--img", default="img")
args.add_argument("--offset", type=float, default=0)
opts = args.parse_args()


class Handler(BaseHTTPRequestHandler):
    def answer(self, code, body, kind):
        self.send_response(code)
        self.send_header("Content-Type", kind)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        path = urlparse(self.path).path
        if path == "/make_utcdate.php":
            t = datetime.datetime.now(datetime.timezone.utc) + datetime.timedelta(seconds=opts.offset)
            self.answer(200, t.strftime("%Y,%m,%d,%H,%M,%S").encode(), "text/plain")
        elif path.startswith("/img/") and path.endswith(".png"):
            file = os.path.join(opts.img, os.path.basename(path))
            if os.path.isfile(file):
                with open(file, "rb") as f:
                    self.answer(200, f.read(), "image/png")
            else:
                self.answer(404, b"not found", "text/plain")
        elif path == "/input":
            self.answer(200, b"the upload form is not served by this stand-in", "text/plain")
        else:
            self.answer(404, b"not found", "text/plain")


server = ThreadingHTTPServer(("127.0.0.1", opts.port), Handler)
print("serving on http://127.0.0.1:%d" % server.server_address[1], flush=True)
try:
    server.serve_forever()
except KeyboardInterrupt:
    sys.exit(0)
