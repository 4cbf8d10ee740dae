"""Stands in for the Amazon S3 service: starts moto_server (moto 5.2.1) on 127.0.0.1.

Usage: python3 stubs/moto_s3.py PORT   (clients reach it through http_proxy=http://127.0.0.1:PORT)

moto writes each listed object's children in the order of its botocore model (StorageClass before
Owner, DisplayName before ID). The service's own schema gives Key, LastModified, ETag, Size,
Owner (ID, DisplayName), StorageClass, and amazonS3's hand-signed listing reads them by position,
so the model is put in that order before the server starts.

moto also gives the owner's grant in a new ACL without the owner's display name, which the service
sends with every canonical-user grant; the grant gets the name moto gives the owner elsewhere. An
object made by a multipart upload gets no ACL at all in moto (reading it fails), where the service
gives it the private one; and moto sets an object's ACL only from headers, taking the bucket's ACL
for an ACL sent in the body, which it reads for buckets; objects get the body's ACL the same way.

The server closes the connection after each reply and says so in "Connection". A client that sends
through it as its proxy (Mono does) reads "Proxy-Connection" instead and would send its next request
on the closed connection, so each reply says it there too. moto names some standard headers in
lower case ("content-type", "last-modified"); the service spells them as HTTP does, and the
metadata dialog looks for "Content-Type" by that spelling, so they are given that spelling.
"""
import sys

import moto.core.utils
import moto.s3.models
import moto.s3.responses
from moto.moto_server.werkzeug_app import DomainDispatcherApplication
from moto.server import main

_load = moto.core.utils._load_service_model


def _first(members, names):
    return dict([(n, members[n]) for n in names if n in members] +
                [(n, m) for n, m in members.items() if n not in names])


def _load_service_model(service_name, model_name):
    model = _load(service_name, model_name)
    if service_name == "s3" and model_name == "service-2":
        shapes = model["shapes"]
        shapes["Object"]["members"] = _first(
            shapes["Object"]["members"], ["Key", "LastModified", "ETag", "Size", "Owner", "StorageClass"])
        shapes["Owner"]["members"] = _first(shapes["Owner"]["members"], ["ID", "DisplayName"])
    return model


moto.core.utils._load_service_model = _load_service_model

_grantee_init = moto.s3.models.FakeGrantee.__init__


def _grantee(self, grantee_id="", uri="", display_name=""):
    if grantee_id == moto.s3.models.OWNER and not display_name:
        display_name = "webfile"
    _grantee_init(self, grantee_id, uri, display_name)


moto.s3.models.FakeGrantee.__init__ = _grantee

_backend_put_object_acl = moto.s3.models.S3Backend.put_object_acl


def _backend_put_object_acl_private(self, bucket_name, key_name, acl, disable_notification=False):
    if acl is None:
        acl = moto.s3.models.get_canned_acl("private")
    _backend_put_object_acl(self, bucket_name, key_name, acl, disable_notification)


moto.s3.models.S3Backend.put_object_acl = _backend_put_object_acl_private

_put_object_acl = moto.s3.responses.S3Response.put_object_acl


def _put_object_acl_from_body(self):
    if self._acl_from_headers(self.headers) is not None or not self.body:
        return _put_object_acl(self)
    acl = self._acl_from_body() or moto.s3.models.FakeAcl([])
    self.backend.put_object_acl(self.bucket_name, self.parse_key_name(), acl)
    return 200, self._get_cors_headers_other(), ""


moto.s3.responses.S3Response.put_object_acl = _put_object_acl_from_body

_call = DomainDispatcherApplication.__call__


def _spelled(name):
    if name != name.lower() or name.startswith("x-"):
        return name
    return "-".join(word.capitalize() for word in name.split("-"))


def _call_closing(self, environ, start_response):
    def start(status, headers, exc_info=None):
        headers = [(_spelled(name), value) for name, value in headers]
        return start_response(status, headers + [("Proxy-Connection", "close")], exc_info)
    return _call(self, environ, start)


DomainDispatcherApplication.__call__ = _call_closing

if __name__ == "__main__":
    main(["-H", "127.0.0.1", "-p", sys.argv[1]])
