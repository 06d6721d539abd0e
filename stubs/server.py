#!/usr/bin/env python3
"""Stand-in for the game's art and clock server (HOST / CN_TIME_URL).

  /img/<key>.png      the PNG <key>.png from the image folder (404 if none)
  /make_utcdate.php   "year,month,day,hour,minute,second" of the server's clock in UTC
  /input?type=..&number=..&direction=..&anim=..&wx=..&wy=..&wz=..
                      the upload page: a form for one PNG; its POST saves it in the image folder
                      as <type>_<number>_<direction>_<anim>_<wx>_<wy>_<wz>.png, the key /img/ serves
                      (400 and nothing saved when the part is no PNG)

Usage: python3 stubs/server.py [--port N] [--img DIR] [--offset SECONDS]
Port 0 picks a free port; the first line printed is "serving on http://127.0.0.1:PORT".
--offset moves the server's clock (to try the game's clock check).
"""
import argparse, datetime, os, sys
from email.parser import BytesParser
from email.policy import HTTP
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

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
            form = ('<form method="post" enctype="multipart/form-data">'
                    '<input type="file" name="png" accept="image/png"><input type="submit" value="upload"></form>')
            self.answer(200, form.encode(), "text/html; charset=utf-8")
        else:
            self.answer(404, b"not found", "text/plain")

    def do_POST(self):
        url = urlparse(self.path)
        if url.path != "/input":
            return self.answer(404, b"not found", "text/plain")
        q = parse_qs(url.query)
        key = "_".join(q[k][0] for k in ("type", "number", "direction", "anim", "wx", "wy", "wz"))
        body = self.rfile.read(int(self.headers["Content-Length"]))
        msg = BytesParser(policy=HTTP).parsebytes(b"Content-Type: " + self.headers["Content-Type"].encode() + b"\r\n\r\n" + body)
        png = next(p for p in msg.iter_parts() if p.get_param("name", header="content-disposition") == "png").get_payload(decode=True)
        if not png.startswith(b"\x89PNG"):  # no file chosen (an empty part) or not a PNG: the folder keeps its art
            return self.answer(400, b"no PNG", "text/plain")
        os.makedirs(opts.img, exist_ok=True)
        with open(os.path.join(opts.img, os.path.basename(key) + ".png"), "wb") as f:
            f.write(png)
        self.answer(200, ("saved %s.png (%d bytes)" % (key, len(png))).encode(), "text/plain; charset=utf-8")


server = ThreadingHTTPServer(("127.0.0.1", opts.port), Handler)
print("serving on http://127.0.0.1:%d" % server.server_address[1], flush=True)
try:
    server.serve_forever()
except KeyboardInterrupt:
    sys.exit(0)
