#!/usr/bin/env python3
"""Stand-in for the HRMS mail web service (HRMS_MailServices.asmx), which can't be had here.

Answers the SOAP 1.1 call MailSendReplyToWithSecurity on 127.0.0.1:8089. Each mail (from, to,
cc, bcc, subject, HTML body) is written as one file into stubs/outbox/ and the reply is SENT.
Where a recipient is no mail address nothing is written and the reply is the reason instead.
Credentials are not checked: the sign-in is not rebuilt."""
import os, re, time, xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from xml.sax.saxutils import escape

PATH = "/TLOG/webservices/HRMSMailService/HRMS_MailServices.asmx"
OUTBOX = os.path.join(os.path.dirname(os.path.abspath(__file__)), "outbox")
ADDRESS = re.compile(r"^[^@\s<>,]+@[^@\s<>,]+\.[^@\s<>,]+$")
ENVELOPE = ('<?xml version="1.0" encoding="utf-8"?><soap:Envelope xmlns:soap="http://schemas.xmlsoap.org/soap/envelope/">'
            '<soap:Body><MailSendReplyToWithSecurityResponse xmlns="http://tempuri.org/">'
            '<MailSendReplyToWithSecurityResult>%s</MailSendReplyToWithSecurityResult>'
            '</MailSendReplyToWithSecurityResponse></soap:Body></soap:Envelope>')


def send(args):
    to = [a.strip() for a in args.get("toEmail", "").split(",") if a.strip()]
    if not to:
        return "No recipient"
    for address in to:
        if not ADDRESS.match(address):
            return "Invalid recipient address: " + address
    os.makedirs(OUTBOX, exist_ok=True)
    with open(os.path.join(OUTBOX, "%d.mail" % time.time_ns()), "w", encoding="utf-8") as f:
        for header, name in (("From", "fromEmail"), ("Reply-To", "replyEmail"), ("To", "toEmail"),
                             ("Cc", "ccEmail"), ("Bcc", "bccEmail"), ("Subject", "emailSubject")):
            f.write("%s: %s\n" % (header, args.get(name, "")))
        f.write("\n" + args.get("emailBody", ""))
    return "SENT"


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def do_POST(self):
        if self.path != PATH:
            self.send_error(404)
            return
        body = ET.fromstring(self.rfile.read(int(self.headers["Content-Length"])))
        call = body.find(".//{http://tempuri.org/}MailSendReplyToWithSecurity")
        args = {child.tag.split("}")[-1]: child.text or "" for child in call}
        reply = (ENVELOPE % escape(send(args))).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(reply)))
        self.end_headers()
        self.wfile.write(reply)


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", 8089), Handler).serve_forever()
