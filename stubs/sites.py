#!/usr/bin/env python3
"""Stand-in for the video sites that GarneLia calls, which can't be reached here.

One HTTP proxy on 127.0.0.1 (the program finds it through http_proxy). HTTPS comes as
CONNECT and is answered over TLS with the certificate that with-stubs makes. Every answer is
computed from the request and catalogue.json, in the format of the site it stands for.
Usage: sites.py FOLDER (holding site.crt and site.key; the port is written to FOLDER/port)."""
import base64, hashlib, hmac, json, os, re, ssl, sys, time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qsl, quote, unquote, urlsplit
from xml.sax.saxutils import quoteattr

CATALOGUE = json.load(open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "catalogue.json")))
# The OAuth consumers that the Vimeo API knows, with their secrets.
VIMEO_CONSUMERS = {"YOUR_VIMEO_CONSUMER_KEY": "YOUR_VIMEO_CONSUMER_SECRET"}


def matches(query):
    """The videos whose title or description holds each word of the query."""
    words = query.lower().split()
    return [v for v in CATALOGUE if all(w in (v["title"] + " " + v["description"]).lower() for w in words)]


def youtube_search(params, request):
    found = matches(params.get("q", ""))
    start, size = int(params.get("start-index", 1)), int(params.get("max-results", 25))
    data = {"totalItems": len(found), "startIndex": start, "itemsPerPage": size}
    items = found[start - 1:start - 1 + size]
    if items:
        data["items"] = [{"id": v["id"], "uploader": v["uploader"], "title": v["title"],
                          "description": v["description"],
                          "thumbnail": {"sqDefault": "https://i.ytimg.com/vi/%s/default.jpg" % v["id"]}}
                         for v in items]
    return 200, "application/json", json.dumps({"apiVersion": "2.1", "data": data})


def oauth_signed(request):
    """Checks the HMAC-SHA1 signature of the request's OAuth header (RFC 5849)."""
    fields = {k: unquote(v) for k, v in re.findall(r'(\w+)="([^"]*)"', request.headers.get("Authorization", ""))}
    fields.pop("realm", None)
    signature, secret = fields.pop("oauth_signature", None), VIMEO_CONSUMERS.get(fields.get("oauth_consumer_key"))
    if signature is None or secret is None:
        return False
    enc = lambda s: quote(s, safe="")
    pairs = sorted((enc(k), enc(v)) for k, v in request.params + list(fields.items()))
    base_url = "%s://%s%s" % (request.url.scheme, request.url.netloc.lower(), request.url.path)
    base = "&".join([request.command, enc(base_url), enc("&".join(k + "=" + v for k, v in pairs))])
    digest = hmac.new((enc(secret) + "&").encode(), base.encode(), hashlib.sha1).digest()
    return hmac.compare_digest(base64.b64encode(digest).decode(), signature)


def vimeo_search(params, request):
    if not oauth_signed(request):
        return 401, "application/json", json.dumps({"stat": "fail", "err": {"code": "401", "msg": "Invalid signature"}})
    found = matches(params.get("query", ""))
    page, size = int(params.get("page", 1)), int(params.get("per_page", 50))
    items = found[(page - 1) * size:page * size]
    videos = {"on_this_page": len(items), "page": page, "perpage": size, "total": len(found)}
    if items:
        videos["video"] = [{"id": v["id"], "title": v["title"], "description": v["description"],
                            "owner": {"display_name": v["uploader"]},
                            "thumbnails": {"thumbnail": [{"width": "100", "height": "75",
                                                          "_content": "http://b.vimeocdn.com/ts/%s_100.jpg" % v["id"]}]}}
                           for v in items]
    return 200, "application/json", json.dumps({"stat": "ok", "videos": videos})


def dailymotion_search(params, request):
    found = matches(params.get("search", ""))
    page, size = int(params.get("page", 1)), int(params.get("limit", 10))
    return 200, "application/json", json.dumps({
        "page": page, "limit": size, "total": len(found), "has_more": page * size < len(found),
        "list": [{"id": v["id"], "title": v["title"], "owner": v["uploader"], "description": v["description"],
                  "thumbnail_180_url": "https://s1.dmcdn.net/%s/180x180.jpg" % v["id"]}
                 for v in found[(page - 1) * size:page * size]]})


def veoh_search(params, request):
    found = matches(params.get("userQuery", ""))
    # offset counts pages, as SearchBar sends it
    size, offset = int(params.get("maxResults", 10)), int(params.get("offset", 0))
    items = found[offset * size:(offset + 1) * size]
    videos = "".join('<video permalinkId=%s title=%s username=%s description=%s medResImage=%s/>' % (
        quoteattr(v["id"]), quoteattr(v["title"]), quoteattr(v["uploader"]), quoteattr(v["description"]),
        quoteattr("http://ll-images.veoh.com/media/%s/med.jpg" % v["id"])) for v in items)
    return 200, "text/xml", '<?xml version="1.0" encoding="UTF-8"?><rsp stat="ok"><videoList offset="%d" items="%d" numItems="%d">%s</videoList></rsp>' % (
        offset, len(found), len(items), videos)


def suggestions(params, request):
    query = params.get("q", "")
    titles = [v["title"].lower() for v in CATALOGUE if query.lower() in v["title"].lower()][:10]
    return 200, "text/javascript", "window.google.ac.h(%s)" % json.dumps([query, [[t, 0, []] for t in titles], {"k": 1}])


def video(id):
    return next((v for v in CATALOGUE if v["id"] == id), {"id": id, "title": "", "files": []})


def file_urls(id, host):
    """The addresses of the video's files on a site's file server."""
    return ["http://%s/videos/%s/%d" % (host, id, n) for n in range(len(video(id)["files"]))]


def signature(id, n):
    return hashlib.sha1(("%s/%s" % (id, n)).encode()).hexdigest()[:16]


def youtube_page(params, request):
    v = video(params.get("v", ""))
    streams = ",".join("itag=%d\\u0026url=%s\\u0026sig=%s\\u0026quality=q%d" % (
        n, quote(url + "?ratebypass=yes", safe=""), signature(v["id"], n), n)
        for n, url in enumerate(file_urls(v["id"], "r1.googlevideo.com")))
    args = '"url_encoded_fmt_stream_map": "%s", ' % streams if streams else ""
    return 200, "text/html", ('<html><head><meta name="title" content=%s></head><body><script>var ytplayer = {"args": '
                              '{%s"video_id": "%s"}};</script><a href="/t?a=1&amp;b=2">Terms</a></body></html>') % (
        quoteattr(v["title"]), args, v["id"])


def vimeo_page(params, request, id):
    return 200, "text/html", '<div class="player" data-config-url="http://player.vimeo.com/v2/video/%s/config?autoplay=0&amp;byline=0"></div>' % id


def vimeo_config(params, request, id):
    files = dict(zip(["hd", "mobile", "sd"], ({"url": url, "height": 360, "width": 640}
                                               for url in file_urls(id, "pdl.vimeocdn.com"))))
    return 200, "application/json", json.dumps({"request": {"files": {"h264": files}}, "video": {"id": id, "title": video(id)["title"]}})


def veoh_page(params, request, id):
    urls = file_urls(id, "content.veoh.com")[:1]
    details = json.dumps(dict({"permalinkId": id}, **({"previewUrl": urls[0]} if urls else {})), separators=(",", ":"))
    return 200, "text/html", "<script>var video = %s;</script>" % details.replace("/", "\\/")


def dailymotion_page(params, request, id):
    urls = file_urls(id, "vid2.ec.dmcdn.net")[:1]
    sequence = json.dumps(dict({"video_id": id}, **({"video_url": quote(urls[0], safe="")} if urls else {}), autoplay=0),
                          separators=(",", ":"))
    return 200, "text/html", '<param name="flashvars" value="sequence=%s">' % quote(sequence, safe="")


def video_file(params, request, id, n):
    """The file's body is made from its id and number, and sent at 256 KB a second at most."""
    kind, size = video(id)["files"][int(n)]
    if request.url.hostname == "r1.googlevideo.com" and params.get("signature") != signature(id, n):
        return 403, "text/plain", "signature"
    pattern = ("%s/%s\n" % (id, n)).encode()
    body = (pattern * (size // len(pattern) + 1))[:size]
    request.send_response(200)
    request.send_header("Content-Type", kind)
    request.send_header("Content-Length", str(size))
    request.end_headers()
    if request.command == "GET":
        for start in range(0, size, 16384):
            request.wfile.write(body[start:start + 16384])
            time.sleep(1 / 16)


ROUTES = [
    ("gdata.youtube.com", "/feeds/api/videos", youtube_search),
    ("vimeo.com", "/api/rest/v2", vimeo_search),
    ("api.dailymotion.com", "/videos", dailymotion_search),
    ("www.veoh.com", "/rest/v2/execute.xml", veoh_search),
    ("suggestqueries.google.com", "/complete/search", suggestions),
    ("www.youtube.com", "/watch", youtube_page),
    ("vimeo.com", r"/(\w+)", vimeo_page),
    ("player.vimeo.com", r"/v2/video/(\w+)/config", vimeo_config),
    ("www.veoh.com", r"/watch/(\w+)", veoh_page),
    ("www.dailymotion.com", r"/video/(\w+)", dailymotion_page),
    (r"r1.googlevideo.com|pdl.vimeocdn.com|content.veoh.com|vid2.ec.dmcdn.net", r"/videos/(\w+)/(\d+)", video_file),
]


class Proxy(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    tunnel = None

    def do_CONNECT(self):
        self.send_response(200, "Connection established")
        self.end_headers()
        self.tunnel = self.path.split(":")[0]
        self.connection = TLS.wrap_socket(self.connection, server_side=True)
        self.rfile = self.connection.makefile("rb")
        self.wfile = self.connection.makefile("wb", buffering=0)

    def do_GET(self):
        self.url = urlsplit(self.path if self.tunnel is None else "https://" + self.tunnel + self.path)
        self.params = parse_qsl(self.url.query, keep_blank_values=True)
        for host, path, route in ROUTES:
            found = re.fullmatch(host, self.url.hostname or "") and re.fullmatch(path, self.url.path)
            if found:
                answer = route(dict(self.params), self, *found.groups())
                break
        else:
            answer = 502, "text/plain", "the stand-in does not serve %s" % self.url.hostname
        if answer is None:
            return
        status, kind, body = answer
        body = body.encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", kind + "; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        if self.command != "HEAD":
            self.wfile.write(body)

    do_HEAD = do_GET

    def log_message(self, format, *args):
        pass


if __name__ == "__main__":
    folder = sys.argv[1]
    TLS = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    TLS.load_cert_chain(os.path.join(folder, "site.crt"), os.path.join(folder, "site.key"))
    server = ThreadingHTTPServer(("127.0.0.1", 0), Proxy)
    server.handle_error = lambda request, address: None  # a client that hangs up is no fault
    with open(os.path.join(folder, "port.tmp"), "w") as f:
        f.write(str(server.server_address[1]))
    os.rename(os.path.join(folder, "port.tmp"), os.path.join(folder, "port"))
    server.serve_forever()
